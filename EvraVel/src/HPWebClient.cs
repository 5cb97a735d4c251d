using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Printing;
using IXVEVO.Models.Cancellation.Interfaces;

namespace EvraVel
{
    /// <summary>
    /// HPWebClient
    /// A simple HTTP stream content uploader
    /// </summary>
    public class HPWebClient : ZalbeVelUploader
    {
        /// <summary>
        /// Form field keys for the job metadata. Keys containing "_t" after their first character
        /// hold text and are quoted in the JSON. The "_i" keys hold numbers and are written bare.
        /// </summary>
        public static String kFormDataDocName = "name";
        /// <summary>
        /// This is matched with IndexOf(...) &gt; 0, so a key that begins with "_t" is not treated
        /// as text.
        /// </summary>
        public static String kFormDataIsTextValue = "_t";
        public static String kFormDataJobCopies = "copies_i";
        public static String kFormDataJobDuplex = "duplex_t";
        public static String kFormDataJobPagesPerSheet = "nup_i";
        public static String kFormDataJobColorMode = "colorMode_t";
        public static String kFormDataJobPageCount = "pageCount_i";
        public static String kFormDataFileSize = "fileSize_i";
        public static String kFormDataOrientation = "orientation_t";

        public static String kJSONProfileFormDataName = "profile";
        public static String kJSONJobMetaDataName = "metadata";

        public static String kJobDuplexOneSided = "OneSided";
        public static String kJobDuplexTwoSidedLongEdge = "TwoSidedLongEdge";
        public static String kJobDuplexTwoSidedShortEdge = "TwoSidedShortEdge";

        public static String kJobColorModeColor = "Color";
        public static String kJobColorModeMonochrome = "Monochrome";
        public static String kJobColorModeGrayscale = "Grayscale";

        public static String kJobOrientationLandscape = "Landscape";
        public static String kJobOrientationPortrait = "Portrait";

        // internal members
        protected DateTime _startTime;
        /// <summary>
        /// Built for each upload from the current tick count, so each request gets its own boundary
        /// string.
        /// </summary>
        protected String _boundary;                          // Upload boundary for our content
        /// <summary>
        /// Holds "--boundary\r\n" and is written before every part.
        /// </summary>
        protected Byte[] _boundaryBytes;                     // Boundary bytes so we don't have to encode them over & over
        protected String _docName;                           // Name of our document to upload
        protected String _contentType;                       // Content type of our document (e.g. application/pdf)
        protected Int32 _chunkBufferSize;                    // Chunk buffer size being uploaded
        protected HttpWebRequest _webRequest;                // HTTP web request object for our upload

        // Property definitions
        public int UploadBufferSize {
            get { return _chunkBufferSize; }
            set { _chunkBufferSize = value; }
        }

        public int Timeout { get; set; }

        public Boolean KeepAlive { get; set; }

        public Dictionary<String, String> FormData { get; set; }

        public WebHeaderCollection Headers { get; set; }

        public HttpStatusCode HttpUploadStatusCode { get; protected set; }
        #region UPLOAD BUFFER SIZE
        /// <summary>
        /// 1MB upload buffer size (good default for Desktop)
        /// </summary>
        public const Int32 UPLOAD_BUFFER_SIZE = 1024 * 1024;
        #endregion

        /// <summary>
        /// An upload buffer size of zero or less falls back to UPLOAD_BUFFER_SIZE (1,048,576
        /// bytes).
        /// </summary>
        public HPWebClient(String destName, Int32 uploadBufferSize = 0) : base(destName) {
            // Milliseconds, so 100 seconds.
            Timeout = 100000;
            KeepAlive = false;
            FormData = new Dictionary<String, String>();
            Headers = new WebHeaderCollection();
            _chunkBufferSize = uploadBufferSize > 0 ? uploadBufferSize : UPLOAD_BUFFER_SIZE;
            HttpUploadStatusCode = HttpStatusCode.ServiceUnavailable; // default in case nothing happens
        }

        #region BEGIN UPLOAD
        /// <summary>
        /// Create an asynchronous stream for the uploader which our async uploads
        /// can then write to.
        /// </summary>
        /// <returns>async upload stream</returns>
        public async Task<Stream> BeginUploadAsync(String docName, ICancelToken cancelToken, String contentType = "application/pdf") {
            // Returns null when no request can be created for the delivery folder. If cancellation
            // is requested after the stream opens, the stream is still returned but no part
            // headers are written to it.
            Stream uploadStream = null;
            _webRequest = HPWebRequestFactory.Create(GetDeliveryFolder());

            if (_webRequest != null) {
                _boundary = "-----------HPJAODClient" + DateTime.Now.Ticks.ToString("x");
                _docName = GetSanitizedDocName(docName);
                _contentType = contentType;
                _boundaryBytes = Encoding.ASCII.GetBytes("--" + _boundary + "\r\n");

                // Assigning Headers replaces the request's whole header collection. It has to come
                // before ContentType and the other header-backed settings, or those would be lost.
                _webRequest.Headers = Headers;
                _webRequest.ContentType = "multipart/form-data; charset=utf-8; boundary=" + _boundary;
                _webRequest.Method = "POST";
                _webRequest.KeepAlive = KeepAlive;
                _webRequest.Timeout = Timeout;
                // This is a process-wide setting. It turns off the 100-Continue handshake for
                // every request made through ServicePointManager, not only this one.
                ServicePointManager.Expect100Continue = false;
                // With write buffering off, the request needs either a content length or chunked
                // encoding. Chunked encoding lets the document be streamed without knowing its
                // size first.
                _webRequest.AllowWriteStreamBuffering = false;
                _webRequest.SendChunked = true;
                _webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

                _startTime = DateTime.Now;

                // Create request stream by writing HTTP request headers 
                uploadStream = await _webRequest.GetRequestStreamAsync();
                if (uploadStream != null && !cancelToken.IsCancellationRequested) {
                    await WriteHeadersAsync(uploadStream, cancelToken);
                }
            }

            return uploadStream;
        }
        #endregion

        #region END UPLOAD
        /// <summary>
        /// Ends the multipart body and returns the service's HTTP status. Exceptions other than
        /// WebException are logged and not rethrown.
        /// </summary>
        public async Task<System.Net.HttpStatusCode> EndUploadAsync(Stream uploadStream) {
            if (_webRequest != null && uploadStream != null) {
                try {
                    // Create our closing HTTP content boundary 
                    byte[] endBoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + _boundary + "--\r\n");
                    // The leading CRLF ends the document bytes before the closing boundary, and
                    // the trailing "--" marks the last part.
                    await uploadStream.WriteAsync(endBoundaryBytes, 0, endBoundaryBytes.Length);
                    // The body has to be complete before a response can be read, so the stream is
                    // closed first.
                    uploadStream.Close();

                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_SUCCESS, "CompleteUploadAsync(getting response data)", string.Format("Total time since job started: {0}", DateTime.Now - _startTime));

                    // now pump out the document content itself 
                    using (WebResponse hpOdResponse = await _webRequest.GetResponseAsync()) {
                        HttpWebResponse response = hpOdResponse as HttpWebResponse;

                        if (response != null) {
                            HttpUploadStatusCode = response.StatusCode;
                            HPProgram.OnDemandLog(HPProgram.LogType.LOG_SUCCESS, "CompleteUploadAsync(success)", string.Format("Total time to upload job: {0}", DateTime.Now - _startTime));
                        }
                    }
                }
                catch (WebException wex) {
                    // Error statuses such as 4xx or 5xx arrive as a WebException, whose response
                    // still carries the status code.
                    HttpWebResponse response = wex.Response as HttpWebResponse;

                    if (response != null) {
                        HttpUploadStatusCode = response.StatusCode;
                    }
                }
                catch (System.Exception ex) {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "CompleteUploadAsync()", string.Format("Time since job started: {0}", DateTime.Now - _startTime));
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "CompleteUploadAsync(getResponse)", ex.Message);
                }
            }
            // Stays ServiceUnavailable when no response was received, including when the request
            // or the stream is null.
            return HttpUploadStatusCode;
        }
        #endregion

        /// <summary>
        /// Reads the print ticket at the given path and adds copies, duplex, pages per sheet,
        /// colour mode and, when known, orientation to FormData. A null path adds nothing. Any
        /// failure is logged, not thrown, and fields already added stay in FormData.
        /// </summary>
        public void ProcessJobIntent(String xmlTicketFile) {
            if (xmlTicketFile != null) {
                try {
                    using (FileStream ticketFileStream = new FileStream(xmlTicketFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        PrintTicket ticket = new PrintTicket(ticketFileStream);
                        int copies = 1;
                        String duplex = null;
                        int pagesPerSheet = 1;
                        String colorMode = null;
                        String orientation = null;

                        if (ticket.CopyCount.HasValue) {
                            copies = ticket.CopyCount.Value;
                        }

                        // Dictionary.Add throws on a key that is already present, so a second call
                        // on the same client fails here and is only logged.
                        FormData.Add(kFormDataJobCopies, Convert.ToString(copies));

                        // Duplex is always sent. A missing duplex value, or any value other than
                        // the three mapped ones, leaves OneSided.
                        duplex = kJobDuplexOneSided; // default from IXVEVO OnDemand API
                        if (ticket.Duplexing == Duplexing.OneSided && ticket.Duplexing.HasValue) {
                            duplex = kJobDuplexOneSided;
                        }
                        else if (ticket.Duplexing == Duplexing.TwoSidedLongEdge && ticket.Duplexing.HasValue) {
                            duplex = kJobDuplexTwoSidedLongEdge;
                        }
                        else if (ticket.Duplexing == Duplexing.TwoSidedShortEdge && ticket.Duplexing.HasValue) {
                            duplex = kJobDuplexTwoSidedShortEdge;
                        }

                        if (duplex != null) {
                            FormData.Add(kFormDataJobDuplex, duplex);
                        }

                        pagesPerSheet = 1; // default from IXVEVO OnDemand API
                        if (ticket.PagesPerSheet.HasValue) {
                            pagesPerSheet = ticket.PagesPerSheet.Value;
                        }

                        FormData.Add(kFormDataJobPagesPerSheet, Convert.ToString(pagesPerSheet));

                        // Colour mode is likewise always sent, and it falls back to Color.
                        colorMode = kJobColorModeColor; // default from IXVEVO OnDemand API
                        if (ticket.OutputColor == OutputColor.Color && ticket.OutputColor.HasValue) {
                            colorMode = kJobColorModeColor;
                        }
                        else if (ticket.OutputColor == OutputColor.Monochrome && ticket.OutputColor.HasValue) {
                            colorMode = kJobColorModeMonochrome;
                        }
                        else if (ticket.OutputColor == OutputColor.Grayscale && ticket.OutputColor.HasValue) {
                            colorMode = kJobColorModeGrayscale;
                        }

                        if (colorMode != null) {
                            FormData.Add(kFormDataJobColorMode, colorMode);
                        }

                        // skip sending page count...
                        // in J4 scenario, we likely aren't sending a print job pagestream, so we don't know yet at
                        // job initiation time.  Not a required parameter for the service to process the request
                        // so skip it.

                        orientation = null;

                        // Orientation is sent only for Landscape or Portrait. A missing
                        // orientation, or any other one, leaves the field out.
                        if (ticket.PageOrientation == PageOrientation.Landscape && ticket.PageOrientation.HasValue) {
                            orientation = kJobOrientationLandscape;
                        }
                        else if (ticket.PageOrientation == PageOrientation.Portrait && ticket.PageOrientation.HasValue) {
                            orientation = kJobOrientationPortrait;
                        }

                        if (orientation != null) {
                            FormData.Add(kFormDataOrientation, orientation);
                        }
                    }
                }
                catch (Exception ex) {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPChooseDestination::GetJobIntent()", "Exception caught: " + ex.Message);
                }
            }
        }

        // WriteHeadersAsync
        // This function does the heavy lifting of writing the per file
        // HTTP multi-part content headers to the upload stream.
        // NOTE: In a real world application you probably don't want 
        // to use Encoding.ASCII.GetBytes() repeatedly because of the amount of total
        // RAM this creates. Use static byte[] buffers instead.
        private async Task WriteHeadersAsync(Stream uploadStream, ICancelToken cancelToken) {
            // Parts go on the wire in this order: the profile JSON part, the document name part,
            // then the file part header. The caller writes the document bytes after that, and
            // EndUploadAsync closes the body. With empty FormData only the file part is written.
            if (this.FormData.Count > 0) {
                // start a new field...
                String formTemplate = "\"{0}\": {1}";
                String formFields = String.Empty;

                // add our job intent into our main HTTP header...
                foreach (var key in this.FormData.Keys) {
                    String fieldName = key;
                    String fieldValue = null;

                    if (formFields.Length > 0) {
                        // we'll reject it if they make a mistake without a comma...
                        formFields += ",";
                    }

                    fieldValue = this.FormData[fieldName];
                    // For example, "duplex_t" gives "OneSided" in quotes, while "copies_i" stays
                    // 2.
                    if (fieldName.IndexOf(kFormDataIsTextValue) > 0) {
                        // if a string, surround with quotes
                        fieldValue = "\"" + fieldValue + "\"";
                    }

                    formFields += String.Format(formTemplate, fieldName, fieldValue);
                }

                // we didn't want the job tag added previously, as it messed up the ordering
                // of the name/value pairs that we wanted to keep in our Job intent
                String formData = "{\"" + kJSONJobMetaDataName + "\": { " + formFields + " } }";

                // Figure out headers for our HTTP profile form data content
                String profileHeaderTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";

                // Write multipart POST header boundary
                await uploadStream.WriteAsync(_boundaryBytes, 0, _boundaryBytes.Length, cancelToken.Token);

                // For example, copies_i=2 and duplex_t=OneSided give {"metadata": { "copies_i":
                // 2,"duplex_t": "OneSided" } }, sent as the value of the "profile" field.
                String header = String.Format(profileHeaderTemplate, kJSONProfileFormDataName, formData);

                Byte[] profileHttpHeaderBytes = System.Text.Encoding.UTF8.GetBytes(header);

                // Write our profile form data for our request
                await uploadStream.WriteAsync(profileHttpHeaderBytes, 0, profileHttpHeaderBytes.Length, cancelToken.Token);

                // separate the parts
                await uploadStream.WriteAsync(_boundaryBytes, 0, _boundaryBytes.Length, cancelToken.Token);

                // Figure out headers for our HTTP content form data content
                header = String.Format(profileHeaderTemplate, kFormDataDocName, _docName);

                Byte[] docNameHttpHeaderBytes = System.Text.Encoding.UTF8.GetBytes(header);

                // Write our doc name form data header for our request
                await uploadStream.WriteAsync(docNameHttpHeaderBytes, 0, docNameHttpHeaderBytes.Length, cancelToken.Token);
            }

            // If cancellation was requested, the file part header is not written.
            if (!cancelToken.IsCancellationRequested) {
                // separate the parts
                await uploadStream.WriteAsync(_boundaryBytes, 0, _boundaryBytes.Length, cancelToken.Token);

                // Figure out headers for our HTTP file content  
                String fileHeaderTemplate = "Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: {1}\r\n\r\n";
                // The header ends with a blank line, so the document bytes written next start the
                // file content directly.
                String fileHeader = String.Format(fileHeaderTemplate, _docName, _contentType);
                Byte[] fileHttpHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);

                // Write our document headers
                await uploadStream.WriteAsync(fileHttpHeaderBytes, 0, fileHttpHeaderBytes.Length, cancelToken.Token);
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "WriteHeadersAsync(starting upload)", string.Format("Time since job started: {0}", DateTime.Now - _startTime));
            }
        }
    }
}
