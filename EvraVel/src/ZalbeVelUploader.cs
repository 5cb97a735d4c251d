namespace EvraVel
{
   using System;
   using System.Collections;
   using System.Collections.Generic;

   /// <summary>
   /// Uploader class
   /// </summary>
   public abstract class ZalbeVelUploader : IParsedDestination
   {
      /// <summary>
      /// The jetadvantage destination object
      /// </summary>
      protected HPDestination _destination = null;

      /// <summary>
      /// The jetadvantage Config Url string
      /// </summary>
      protected String _configUrl = null;

      /// <summary>
      /// Builder class for the destination xml file
      /// </summary>
      protected HPDestinationXMLBuilder _destXmlBuilder = null;

      /// <summary>
      /// jetadvantage deliver URL
      /// </summary>
      protected String _deliveryFolder = null;

      /// <summary>
      /// User validation flag
      /// </summary>
      protected bool _unauthorizedUser = false;

      /// <summary>
      /// The cloud server Url supplied from an entitlement
      /// </summary>
      protected string _serverUrl = null;

      /// <summary>
      /// the found destination rebuild
      /// </summary>
      protected bool _foundDestForRebuild = false;

      /// <summary>
      /// callback function for parseDestination
      /// </summary>
      /// <param name="dest">found the specific destination </param>
      virtual public void ParsedDestination(HPDestination dest)
      {
         // Only a destination whose Name matches the one being searched is saved and adopted. All
         // others are ignored.
         if ((dest != null) && (null != _destination) && (_destination.Name ==  dest.Name))
         {
            dest.Save();
            _foundDestForRebuild = true;
            _destination = dest;
         }
      }

      /// <summary>
      /// Default extesion for generic sanitization method
      /// </summary>
      protected string DEFAULT_EXTENSION = ".pdf";

      /// <summary>
      /// Constructor of uploader which takes in destination name.
      /// </summary>
      /// <param name="destName">name of the destination</param>
      protected ZalbeVelUploader(String destName)
      {            
         // Attributes start empty and are filled by Load or RebuildDestination.
         _destination = new HPDestination(destName, String.Empty);
      }

      /// <summary>
      /// Creates the server uri for posting the content.
      /// </summary>
      /// <returns>the specific URL assigned by the service provider</returns>
      protected String GetDeliveryFolder()       
      {
         // RebuildDestination runs only when Load returns false. Without both keys, the previous
         // _deliveryFolder is returned, which is null at first.
         if (_destination.Load() || RebuildDestination())
         {
            Dictionary<String, String> destAttributes = _destination.GetAttributes();
            if (destAttributes.ContainsKey("deliveryPath") && destAttributes.ContainsKey("apiUrl"))
            {
               String deliverPath = destAttributes["deliveryPath"];
               String apiUrl = destAttributes["apiUrl"];
               // Joined as-is with no separator inserted.
               _deliveryFolder = apiUrl + deliverPath;
               // configurationUrl is optional. _configUrl keeps its prior value when it is absent.
               if (destAttributes.ContainsKey("configurationUrl"))
               {
                  _configUrl = destAttributes["configurationUrl"];
               }
            }
         }

         return _deliveryFolder;
      }

      /// <summary>
      /// This is a Generic document name sanitizer.
      /// Specification:  
      ///  1.  Removes any leading directories in the path so that only the leaf remains.
      ///  2.  Removes any/all extensions from the leaf.
      ///  3.  Turns any invalid filename characters into underscores
      ///
      /// Desired sanitized result: A simple clean document name without extension.
      /// </summary>
      /// <param name="docName">File name passed in for sanitation.</param>
      /// <returns>Sanitized string.</returns>
      protected String GetSanitizedDocName(String docName)
      {
         // docName must not be null, because IndexOf is called on it.
         String resultDocName = docName;

         //  Look for the uri portion.   Should just be a check for
         //  the scheme portion of a uri.
         int indexHttp = docName.IndexOf("://");

         //  Let's parse out whatever precedes the leaf.   Could be
         //  a uri or a UNC directory or whatever.
         if (indexHttp >= 0)
         {
            // The scheme is removed, then a trailing ".pdf" (case-sensitive). The host and path
            // stay and later become underscores.
            string docName2 = docName.Substring(indexHttp + ("://").Length);

            if ((docName2.LastIndexOf(DEFAULT_EXTENSION) >= 0) && (docName2.LastIndexOf(DEFAULT_EXTENSION)) == (docName2.Length - DEFAULT_EXTENSION.Length))
            {
               docName2 = docName2.Substring(0, (docName2.Length - DEFAULT_EXTENSION.Length));
            }

            //  Get the last occurrence of the '/'.
            int slashIndex = docName2.LastIndexOf('/');

            // Only one trailing '/' is removed.
            if ((slashIndex + 1) == docName2.Length)
            {
               // The document name was entered with a trailing path separator,
               // most likely because the user supplied a hyperlink.  Remove the
               // trailing separator and try extracting the document name again.
               docName2 = docName2.Substring(0, (docName2.Length - 1));
               slashIndex = docName2.LastIndexOf('/');
            }

            if (slashIndex == -1)
            {
               //  Didn't find any delimiters.   OK, we're done.
               resultDocName = docName2;
            }
            else
            {
               //  get leaf name, which is a filename possibly with extensions
               string leafName = docName2.Substring(slashIndex + 1, (docName2.Length - (slashIndex + 1)));

               //  find any '.'
               int dotIndex = leafName.IndexOf('.');

               //  find any params in the uri.
               int questionIndex = leafName.IndexOf('?');

               int termIndex = -1;

               if (dotIndex == -1)
               {
                  termIndex = questionIndex;
               }
               else
               {
                  if (-1 == questionIndex)
                  {
                     termIndex = dotIndex;
                  }
                  else if (dotIndex < questionIndex)
                  {
                     termIndex = dotIndex;
                  }
                  else
                  {
                     termIndex = questionIndex;
                  }
               }

               if (termIndex != 0)
               {
                  if (termIndex == -1)
                  {
                     resultDocName = docName2.Substring(0, (slashIndex + 1));
                     resultDocName += leafName;
                  }
                  else
                  {
                     resultDocName = docName2.Substring(0, (slashIndex + 1));
                     resultDocName += leafName.Substring(0, termIndex);
                  }
               }
               else
               {
                  resultDocName = docName2.Substring(0, docName2.LastIndexOf('/'));
               }
            }
         }
         else
         {
            //  Watch out for acrobat integration crap in the file path.
            string docName2 = String.Empty;

            //  Find the last occurance of '\'
            int slashIndex = docName.LastIndexOf('\\');

            // Only '\' separates folders here. Forward slashes stay and become '_'.
            if (slashIndex == -1)
            {
               //  Didn't find any delimiters.   OK, we're done.
               docName2 = docName;
            }
            else
            {
               docName2 = docName.Substring(slashIndex + 1, (docName.Length - (slashIndex + 1)));
            }

            if ((docName2.LastIndexOf(DEFAULT_EXTENSION) >= 0) && (docName2.LastIndexOf(DEFAULT_EXTENSION)) == (docName2.Length - DEFAULT_EXTENSION.Length))
            {
               docName2 = docName2.Substring(0, (docName2.Length - DEFAULT_EXTENSION.Length));
            }

            //  find the first extension, so all of them are removed
            int dotIndex = docName2.IndexOf('.');

            if (dotIndex == -1)
            {
               resultDocName = docName2;
            }
            else
            {
               resultDocName = docName2.Substring(0, dotIndex);
            }
         }

         // Now remove any invalid filename characters from whatever remains by
         // translating them into '_'.
         char[] invalidChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
         String result = String.Empty;

         // Each character in invalidChars becomes one '_', so the length does not change.
         for (int i = 0; i < resultDocName.Length; i++)
         {
            bool shouldTransform = false;

            for (int j = 0; j < invalidChars.Length; j++)
            {
               if (resultDocName[i] == invalidChars[j])
               {
                  shouldTransform = true;
                  break;
               }
            }

            if (shouldTransform)
            {
               result = result.Insert(result.Length, "_");
            }
            else
            {
               result = result.Insert(result.Length, resultDocName.Substring(i, 1));
            }
         }

         return result; // return the final sanitized filename
      }

      /// <summary>
      /// Method will rebuild a single destination for the find from destination search
      /// current implemetation will be called when reference is not found
      /// the base class is not polluted with this type functionality.
      /// </summary>
      /// <returns>true if found , false otherwise</returns>
      protected bool RebuildDestination()
      {
         bool returnValue = false;
         // The flag is reset so that only a match found during this call counts.
         _foundDestForRebuild = false;

         if (null == _destXmlBuilder)
         {
            // The builder is created once and reused by later rebuilds.
            _destXmlBuilder = new HPDestinationXMLBuilder("HPOnDemandUI.dll", "DeliverPrintJob");
         }

         if (null != _destXmlBuilder)
         {
            HPOnDemandClient onDemandClient = new HPOnDemandClient(HPCredential.Create());
            string result = onDemandClient.GetAvailableAppsContent();

            if (!String.IsNullOrEmpty(result))
            {
               ArrayList payLoad = HPOnDemandUtility.ParseJSONPayloadAsArrayList(result, "data");
               // Stops at the first entry that produces the matching destination.
               foreach (Dictionary<string, object> dict in payLoad)
               {
                  // A failing entry is logged and skipped, and the loop moves on to the next one.
                  try
                  {
                     string xml = _destXmlBuilder.BuildXMLFromJSONEntry(dict);
                     
                     if(!String.IsNullOrEmpty(xml))
                     {
                        // This object is passed as the IParsedDestination, so a match reaches
                        // ParsedDestination, which sets _foundDestForRebuild.
                        if(0  < HPDestinationXMLBuilder.CreateDestinationsFromXML(xml,
                           0u,
                           this,
                           null))
                        {
                           if (true == _foundDestForRebuild)
                           {
                              returnValue = true;
                              break;
                           }                                    
                        }
                     }                 
                  }
                  catch (Exception ex)
                  {
                     HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "ZalbeVelUploader::ProcessJobIntent()", "Exception caught: " + ex.Message);
                  }
               }
            }
            else if(System.Net.HttpStatusCode.Unauthorized == onDemandClient.GetWebStatusCode())
            {
               _unauthorizedUser = true;
            }
         }
         return returnValue;
      }
   }
}
