using System;
using System.Net;
using System.IO;

namespace EvraVel
{
    /// <summary>
    /// A lazily created singleton whose CreateWebRequest can be overridden. The protected
    /// constructor registers any derived instance as the one Create uses.
    /// </summary>
    public class HPWebRequestFactory
    {
        // Create our singleton instance
        protected static HPWebRequestFactory fFactory;

        protected HPWebRequestFactory() {
            fFactory = this;
        }

        static HPWebRequestFactory() { }

        // Static construction and initialization on first access to get Instance
        public static HPWebRequestFactory Instance() {
            if (fFactory == null)
                fFactory = new HPWebRequestFactory();

            return fFactory;
        }

        // Static construction and initialization on first access and then create
        public static HttpWebRequest Create(String url) {
            HttpWebRequest webRequest = null;

            if (Instance() != null) {
                webRequest = fFactory.CreateWebRequest(url);
            }

            return webRequest;
        }

        // Factory method that creates the actual web request
        protected virtual HttpWebRequest CreateWebRequest(String url) {
            HttpWebRequest webRequest = null;

            try {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "CreateWebRequest() - url =", url);
                // Any failure is logged and gives null. This includes a URL whose scheme does not
                // produce an HttpWebRequest, which makes this cast throw.
                webRequest = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (UriFormatException uex) {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "CreateWebRequest()", "BadURI:" + uex.Message);
            }
            catch (Exception ex) {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "CreateWebRequest()", ex.Message);
            }

            return webRequest;
        }
    }
}
