using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using IXVEVO.Models.Cancellation;

namespace EvraVel
{
    /// <summary>
    /// Delivers one document to a named destination of the cloud service, signing the user in
    /// first when the stored sign-in does not validate, and keeps the outcome as its status.
    /// </summary>
    public class HPOnDemandJobDelivery
    {
        /// <summary>
        /// kJobDeliveryFailed is first, so it has the value 0 and is the initial status. Deliver
        /// logs the names as they stand.
        /// </summary>
        public enum EJobDeliveryStatus
        {
            kJobDeliveryFailed,
            kJobDeliverySuccess,
            kJobDeliveryFailedCancelledLogin,
            kJobDeliveryFailedInvalidLogin,
            kJobDeliveryFailedJobFileNotReady,
            kJobDeliveryFailedSaveCredentials,
            kJobDeliveryFailedCreateDeliveryClient,
            kJobDeliveryFailedServerConnection,
            kJobDeliveryFailedUnknownDeliveryEndPoint,
            kJobDeliveryFailedUpload
        }

        private EJobDeliveryStatus _status = EJobDeliveryStatus.kJobDeliveryFailed;

        public HPOnDemandJobDelivery(string document, string destinationName)
        {
            Document = document;
            DestinationName = destinationName;
        }

        public string Document { get; private set; }

        public string DestinationName { get; private set; }

        public EJobDeliveryStatus GetDeliveryStatus()
        {
            return _status;
        }

        /// <summary>
        /// Runs the delivery on the calling (worker) thread; the sign-in window, when needed, is
        /// shown modally over the owner on the owner's thread.
        /// </summary>
        public bool Deliver(Control owner)
        {
            _status = Run(owner);
            HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPOnDemandJobDelivery::Deliver()", _status.ToString());
            return _status == EJobDeliveryStatus.kJobDeliverySuccess;
        }

        private EJobDeliveryStatus Run(Control owner)
        {
            if (string.IsNullOrEmpty(Document) || !File.Exists(Document))
            {
                return EJobDeliveryStatus.kJobDeliveryFailedJobFileNotReady;
            }

            HPCredential credentials = HPCredential.Create();
            HPOnDemandClient client = new HPOnDemandClient(credentials);
            // The app list is fetched only to test the stored token, and its content is not used.
            string apps = client.GetAvailableAppsContent();
            if (string.IsNullOrEmpty(apps))
            {
                // Only a 401 leads to sign-in. Timeouts and other errors end the delivery here.
                if (client.GetWebStatusCode() != HttpStatusCode.Unauthorized)
                {
                    return EJobDeliveryStatus.kJobDeliveryFailedServerConnection;
                }
                // The form is created on the owner's thread through Invoke, so its window belongs
                // to that thread. The owner needs a created handle for Invoke to work.
                using (var authForm = (HPAuthForm)owner.Invoke(new Func<HPAuthForm>(() => new HPAuthForm(credentials))))
                {
                    // This worker blocks until the dialog closes, since Invoke waits for
                    // ShowDialog to return.
                    if ((DialogResult)owner.Invoke(new Func<DialogResult>(() => authForm.ShowDialog(owner))) != DialogResult.OK)
                    {
                        return authForm.ExceededSigninFailureRetries() ? EJobDeliveryStatus.kJobDeliveryFailedInvalidLogin : EJobDeliveryStatus.kJobDeliveryFailedCancelledLogin;
                    }
                }
                // Reloaded because ValidateUser saved the new token to storage on success.
                credentials = HPCredential.Create();
                if (!credentials.Exists())
                {
                    return EJobDeliveryStatus.kJobDeliveryFailedSaveCredentials;
                }
                client = new HPOnDemandClient(credentials);
            }

            HPWebClient uploadClient = client.CreateUploadClient(DestinationName);
            if (uploadClient == null)
            {
                return EJobDeliveryStatus.kJobDeliveryFailedCreateDeliveryClient;
            }
            using (var cancel = new CancelTokenSource())
            {
                Stream uploadStream;
                try
                {
                    // Result blocks this thread. A failure arrives wrapped in AggregateException,
                    // which the general catch takes.
                    uploadStream = uploadClient.BeginUploadAsync(Path.GetFileName(Document), cancel.Token).Result;
                }
                catch (Exception ex)
                {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandJobDelivery::RunAsync()", ex.Message);
                    return EJobDeliveryStatus.kJobDeliveryFailedServerConnection;
                }
                if (uploadStream == null)
                {
                    return EJobDeliveryStatus.kJobDeliveryFailedUnknownDeliveryEndPoint;
                }
                try
                {
                    using (var document = new FileStream(Document, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        document.CopyTo(uploadStream);
                    }
                }
                catch (Exception ex)
                {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandJobDelivery::RunAsync()", ex.Message);
                    return EJobDeliveryStatus.kJobDeliveryFailedUpload;
                }
                HttpStatusCode result = uploadClient.EndUploadAsync(uploadStream).Result;
                // Only 200 counts as delivered. Any other status, including other 2xx codes, is a
                // failed upload.
                return result == HttpStatusCode.OK ? EJobDeliveryStatus.kJobDeliverySuccess : EJobDeliveryStatus.kJobDeliveryFailedUpload;
            }
        }
    }
}
