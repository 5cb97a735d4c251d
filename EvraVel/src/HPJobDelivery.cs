/*
 * Uploads a print job while showing a form, then reports the outcome to the user in a modal status
 * dialog. DeliverJobWithStatus runs StartManagedThread on its own worker thread and waits for it
 * to finish. That thread runs the upload through HPUpoadForm, turns the job's delivery status into
 * a message, and shows HPStatusForm. HPOnDemandApps fetches the available-apps content with the
 * given credentials and pulls out the JSON "data" array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace EvraVel
{
  public class HPJobDelivery
  {
    /// <summary>
    /// Deliver job using a instance of HPOnDemandJobDelivery class.
    /// </summary>
    /// <param name="odjd">The HPOnDemandJobDelivery instance.</param>
    public static void DeliverJobWithStatus(HPOnDemandJobDelivery odjd)
    {
      Application.EnableVisualStyles();

      // Join blocks the caller until the worker thread has closed both forms, so delivery is
      // finished when this method returns.
      Thread workerThread = new Thread(new ParameterizedThreadStart(StartManagedThread));
      workerThread.Start(odjd);
      workerThread.Join();
    }

    public static void StartManagedThread(object obj)
    {
      HPOnDemandJobDelivery odjd = (HPOnDemandJobDelivery)obj;

      using (HPUpoadForm form = new HPUpoadForm(odjd))
      {
        // Init a default error message that could be overwritten by something more specific
        string msg = string.Format(Resources._string.IDS_UPLOAD_FAILED, odjd.DestinationName);
        // The upload's boolean result goes to the status form alongside the message, which depends
        // only on the delivery status read after the upload.
        bool uploadResult = form.UploadJobWithStatus();

        // Tell the user the job submission result.
        switch (odjd.GetDeliveryStatus())
        {
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliverySuccess:
            // Success
            msg = string.Format(Resources._string.IDS_JOB_SUCCESS, odjd.DestinationName);
            break;
          case  HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedCancelledLogin:
            // Cancelled login
            msg = Resources._string.IDS_PRINT_CANCELLED;
            break;
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedInvalidLogin:
            // Wrong login info
            msg = Resources._string.IDS_LOGON_ERROR;
            break;
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedJobFileNotReady:
            // Job upload file not ready
            msg = string.Format(Resources._string.IDS_UPLOAD_FAILED, odjd.DestinationName);
            break;
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedSaveCredentials:
            // User not signed into Direct Print - That means data wasn't exist
            msg = Resources._string.IDS_USER_NOT_SIGNED_IN;
            break;
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedCreateDeliveryClient:
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedServerConnection:
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedUnknownDeliveryEndPoint:
          case HPOnDemandJobDelivery.EJobDeliveryStatus.kJobDeliveryFailedUpload:
            // Upload failed
            msg = string.Format(Resources._string.IDS_UPLOAD_FAILED, odjd.DestinationName);
            break;
          // Statuses not listed here keep the upload-failed message set before the upload.
          default:
            // Unexpected
            break;
        }

        using (HPStatusForm statusForm = new HPStatusForm(msg, uploadResult, odjd))
        {
          if (statusForm != null) statusForm.ShowDialog();
        }
      }
    }
  }

  /// <summary>
  /// Response handling class. Contains operations specific IXVEVO Direct Print OnDemand data.
  /// </summary>
  class HPOnDemandApps
  {
    /// <summary>
    /// Builds a client from the credentials and returns its raw content, the string that
    /// ParseAppsPayload takes.
    /// </summary>
    public static string GetAvailableAppsPayload(HPCredential creds)
    {
      HPOnDemandClient client = new HPOnDemandClient(creds);
      return client.GetAvailableAppsContent();
    }

    public static ArrayList ParseAppsPayload(string appData)
    {
      ArrayList apps = null;

      try
      {
        System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
        var itemsMap = ser.Deserialize<Dictionary<string, object>>(appData);

        if (itemsMap.ContainsKey("data"))
        {
          // JavaScriptSerializer returns JSON arrays as ArrayList. If "data" is not an array, this
          // cast throws, the catch handles it and the method returns null.
          apps = (ArrayList)itemsMap["data"];
        }
      }
      catch (Exception e)
      {
        // Null or malformed JSON also ends up here, so callers get null instead of an exception,
        // as they do when "data" is missing.
        HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPOnDemandApps::ParseAppsPayload()", "Exception caught: " + e.Message);
      }

      return apps;
    }
  }
}
