using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace EvraVel
{
    /// <summary>
    /// The cloud service's client: signs the user in for a token, lists the user's apps and creates
    /// the upload client. The service address is read from the registry value OnDemandServer beside
    /// the stored credentials, else the default below.
    /// </summary>
    public class HPOnDemandClient
    {
        private const string kDefaultServerUrl = "https://www.cloudservice.example";
        private const string kServerRegistryKey = @"Software\HP\HP Print Settings\HP JetAdvantage On Demand";
        private const string kServerRegistryOverride = "OnDemandServer";
        private const string kSignInPath = "/api/signin";
        private const string kAppsPath = "/api/apps";

        private readonly HPCredential _credentials;
        /// <summary>
        /// Both describe only the most recent Send. A status of 0 means no HTTP response arrived,
        /// and callers then fall back to _exceptionStatus.
        /// </summary>
        private HttpStatusCode _statusCode;
        private WebExceptionStatus _exceptionStatus;

        public HPOnDemandClient(HPCredential credentials)
        {
            _credentials = credentials;
        }

        /// <summary>
        /// Signs in with User and Secret; on success keeps the token in the credentials and saves them.
        /// </summary>
        public bool ValidateUser()
        {
            var signIn = new Dictionary<string, string> { { "email", _credentials.User }, { "password", _credentials.Secret } };
            // Sign-in sends no bearer header. The body is {"email":...,"password":...} as UTF-8
            // JSON.
            string response = Send("POST", GetServerUrl() + kSignInPath, new JavaScriptSerializer().Serialize(signIn), false);
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }
            object token;
            // A token that is missing, empty or not a string counts as a failed sign-in.
            if (!new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response).TryGetValue("token", out token) || string.IsNullOrEmpty(token as string))
            {
                return false;
            }
            // The token is set before saving, so the saved credentials carry it.
            _credentials.Token = (string)token;
            _credentials.SaveCredentials();
            return true;
        }

        /// <summary>
        /// The user's apps as JSON ({"data":[...]}), or null on failure.
        /// </summary>
        public string GetAvailableAppsContent()
        {
            return Send("GET", GetServerUrl() + kAppsPath, null, true);
        }

        public HttpStatusCode GetWebStatusCode()
        {
            return _statusCode;
        }

        public WebExceptionStatus GetWebExceptionStatusCode()
        {
            return _exceptionStatus;
        }

        public string GetServerUrl()
        {
            string server = HPOnDemandUtility.GetRegistryStringValue(kServerRegistryKey, kServerRegistryOverride);
            return string.IsNullOrWhiteSpace(server) ? kDefaultServerUrl : server.TrimEnd('/');
        }

        /// <summary>
        /// An upload client for the named app, carrying the user's authorisation.
        /// </summary>
        public HPWebClient CreateUploadClient(string appName)
        {
            var client = new HPWebClient(appName);
            // The token is read now, so a token obtained later does not reach this client.
            client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + _credentials.Token);
            return client;
        }

        private string Send(string method, string url, string body, bool authorize)
        {
            string result = null;
            // Reset so a failed call never reports the previous call's codes.
            _statusCode = 0;
            _exceptionStatus = WebExceptionStatus.Success;
            HttpWebRequest request = HPWebRequestFactory.Create(url);
            if (request == null)
            {
                // A request that could not be created is reported as a name resolution failure,
                // with status 0.
                _exceptionStatus = WebExceptionStatus.NameResolutionFailure;
                return null;
            }
            try
            {
                request.Method = method;
                // 30000 ms is 30 s, covering both the request stream and the response.
                request.Timeout = 30000;
                if (authorize)
                {
                    request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + _credentials.Token);
                }
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json";
                    // The length is the UTF-8 byte count, not the character count. E.g. "é" is one
                    // character but two bytes.
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // HttpWebRequest throws WebException for error statuses, so result is set only on
                // a success status.
                var response = (HttpWebResponse)request.GetResponse();
                _statusCode = response.StatusCode;
                result = HPOnDemandUtility.BuildStringFromResponse(response);
            }
            catch (WebException wex)
            {
                _exceptionStatus = wex.Status;
                var response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    _statusCode = response.StatusCode;
                    // The error response is closed so its connection is released.
                    response.Close();
                }
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandClient::Send()", url + ": " + wex.Message);
            }
            catch (Exception ex)
            {
                _exceptionStatus = WebExceptionStatus.UnknownError;
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandClient::Send()", url + ": " + ex.Message);
            }
            return result;
        }
    }
}
