namespace EvraVel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Class DynamicSplashFiles.
    /// </summary>
    public class DynamicSplashFiles
    {
        /// <summary>
        /// The z dynamic splash server name
        /// </summary>
        private const string kDynamicSplashServerName = @"https://splashserver.example/resources";

        /// <summary>
        /// The z dynamic splash server registry override
        /// </summary>
        private const string kDynamicSplashServerRegistryOverride = @"DynamicSplashServer";

        /// <summary>
        /// The z HTTP only
        /// </summary>
        private const string kHttpOnly = "http";

        /// <summary>
        /// The z HTTP prefix
        /// </summary>
        private const string kHttpPrefix = "http://";

        /// <summary>
        /// The z HTTPS prefix
        /// </summary>
        private const string kHttpsPrefix = "https://";

        /// <summary>
        /// The destination directory path that will be used to store any dynamic splash files.
        /// </summary>
        private string _splashDestDirRoot;

        /// <summary>
        /// The more information link
        /// </summary>
        private string _moreInfoLink;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicSplashFiles" /> class.
        /// </summary>
        public DynamicSplashFiles()
        {
            // Save off a temp directory name that will not already exist in any way.
            _splashDestDirRoot = Path.GetFullPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Gets the more information link.
        /// </summary>
        /// <returns>A more information link if found, string.Empty otherwise.</returns>
        public string GetMoreInfoLink()
        {
            // Null until GetSplashFilesAsync has read a page, and an empty string when the page
            // has no link.
            return(_moreInfoLink);
        }

        /// <summary>
        /// Contacts the specified server and attempts to find dynamic splash files for the current locale.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public async Task<List<string>> GetSplashFilesAsync()
        {
            // Stays null on every path that does not reach the download.
            List<string> retValue = null;

            try
            {
                string serverName = string.Empty;
                string serverContents = string.Empty;
                List<string> files = null;

                // Try to figure out what server we should talk to
                if (GetInitialServerName(out serverName) == true)
                {
                    // Try going to the server.
                    if (HttpFileRetriever.QueryServerForContents(serverName, out serverContents) == true)
                    {
                        // We were able to get the contents from the server
                        DynamicSplashJsonParser jsonReader = new DynamicSplashJsonParser(GetBodyTextOfHtml(serverContents));

                        // Save off the more info link.
                        _moreInfoLink = jsonReader.GetDynamicSplashLink();

                        // Check to see if there is a different server name in the contents
                        string httpServerName = jsonReader.GetServerName();
                        // Kept apart from httpServerName so the bare value from the page stays
                        // available for the concatenation below.
                        string fullServerName = httpServerName;
                        if (string.IsNullOrWhiteSpace(fullServerName) == false)
                        {
                            // We have a property indicating that there is a server other than where we're talking to.
                            // If the server doesn't already have http on it - we need to add it based upon what the originating server name started with
                            if(fullServerName.StartsWith(kHttpOnly) == false)
                            {
                                // A server name from the page without a scheme borrows the scheme
                                // of the server actually queried, so an https origin never yields
                                // a plain http download base.
                                string serverPrefix = serverName.StartsWith(kHttpsPrefix) == true ? kHttpsPrefix : kHttpPrefix;
                                fullServerName = serverPrefix;
                                fullServerName += httpServerName;
                            }
                        }

                        // Now, check to see if there were any JSON properties that indicate we have any dynamic splash files.
                        files = null;
                        // All three must hold before anything is downloaded: a base address, a
                        // non-empty more-info link and at least one image for the display
                        // language. A page with images but no link downloads nothing.
                        if ((string.IsNullOrWhiteSpace(fullServerName) == false) && 
                            (string.IsNullOrWhiteSpace(_moreInfoLink) == false) && 
                            jsonReader.GetDynamicSplashFiles(CultureInfo.CurrentUICulture.ToString(), out files) == true)
                        {
                            // We have a destination directory, lets just try and download them - its ok if they fail.
                            HPOnDemandUtility.CreateDirectory(_splashDestDirRoot);

                            // Individual download failures are left to the retriever; the result
                            // list it returns becomes the caller's list of local splash files.
                            HttpFileRetriever fileRetriever = new HttpFileRetriever();
                            retValue = await fileRetriever.DownloadFilesFromServerAsync(fullServerName, _splashDestDirRoot, files);
                        }
                    }
                }
            }
            catch (Exception theE)
            {
                // Any failure is logged at info level and swallowed, so the caller gets null
                // rather than an exception and the splash simply does not appear.
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "DynamicSplashFiles::CheckForSplashFilesAsync()", theE.Message);
            }
            // Null whenever the server, the page or the language entry yields nothing usable;
            // callers must handle null, not just an empty list.
            return retValue;
        }

        /// <summary>
        /// Cleans up.
        /// </summary>
        public void Cleanup()
        {
            // Removes the per-instance GUID folder; the same folder is used by every download made
            // through this instance.
            HPOnDemandUtility.CleanupDirectory(_splashDestDirRoot);
        }

        /// <summary>
        /// Gets the body text of the provided HTML file.
        /// </summary>
        /// <param name="fullString">The full string.</param>
        /// <returns>The bodytext of the provided string.</returns>
        public static string GetBodyTextOfHtml(string fullString)
        {
            string innerBody = string.Empty;

            // Null, empty or whitespace-only input returns an empty string.
            if (string.IsNullOrWhiteSpace(fullString) == false)
            {
                // Remove tabs, newlines, returns
                innerBody = System.Text.RegularExpressions.Regex.Replace(fullString, @"(\t|\n|\r)", string.Empty);

                // Regex: <body>(?<theBody>.*)<\/body>
                // Ex: <body>REGEX</body>
                System.Text.RegularExpressions.RegexOptions theOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
                // The greedy .* spans from the first <body> to the last </body>. The tag must be
                // written exactly as <body>; a tag with attributes does not match.
                System.Text.RegularExpressions.Regex theRegEx = new System.Text.RegularExpressions.Regex(@"<body>(?<theBody>.*)</body>", theOptions);
                System.Text.RegularExpressions.Match theMatch = theRegEx.Match(innerBody);
                if (theMatch.Success == true)
                {
                    // Without a body element the whole text, minus tabs and line breaks, is passed
                    // on unchanged.
                    innerBody = theMatch.Groups["theBody"].Value;
                }
            }
            return innerBody;
        }

        /// <summary>
        /// Gets the initial servername.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <returns><c>true</c> if the initial server name was retrieved, <c>false</c> otherwise.</returns>
        public virtual bool GetInitialServerName(out string serverName)
        {
            // Try to acquire it from Windows Registry, if it doesn't exist, use the hard coded server for now.
            string initialServer = HPOnDemandUtility.GetRegistryStringValue(@"Software\HP\HP Print Settings\HP JetAdvantage On Demand", kDynamicSplashServerRegistryOverride);
            serverName = (string.IsNullOrWhiteSpace(initialServer) == false) && ((initialServer.StartsWith(kHttpPrefix) == true) || (initialServer.StartsWith(kHttpsPrefix) == true)) ? initialServer : kDynamicSplashServerName;
            // Always true in practice, because the fallback constant is never blank.
            return (string.IsNullOrWhiteSpace(serverName) == false);
        }
    }
}
