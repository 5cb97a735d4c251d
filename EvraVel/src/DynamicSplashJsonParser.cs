namespace EvraVel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Class DynamicSplashJsonParser.
    /// </summary>
    public class DynamicSplashJsonParser
    {
        /// <summary>
        /// The _json
        /// </summary>
        private readonly string _json;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicSplashJsonParser" /> class.
        /// </summary>
        /// <param name="json">The json.</param>
        public DynamicSplashJsonParser(string json)
        {
            // The whole payload is lower-cased, so keys, the server name and the link all reach
            // callers in lower case, and lookups must use lower-case keys.
            _json = (string.IsNullOrWhiteSpace(json) == false) ? json.ToLower() : string.Empty;
        }

        /// <summary>
        /// Gets the dynamic splash files.
        /// </summary>
        /// <param name="myLanguage">My language.</param>
        /// <param name="files">The files.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        public bool GetDynamicSplashFiles(string myLanguage, out List<string> files)
        {
            files = null;
            if ((string.IsNullOrWhiteSpace(_json) == false) && (string.IsNullOrWhiteSpace(myLanguage) == false))
            {
                // "language": {
                // "da-dk": {"dynamicsplashimages": [], "localizedsplashtext": "",},
                // "en-us": {"dynamicsplashimages": ["image1.jpg", "image2.jpg", "image3.jpg"], "localizedsplashtext": "...",},

                // Try to parse all of the JSON from the full string, starting with the "language" tag
                Dictionary<string, object> dict = HPOnDemandUtility.ParseJSONPayload(_json, "language");
                object obj = null;
                // Matches the lower-cased payload; for example the display culture "en-US" becomes
                // the key "en-us".
                myLanguage = myLanguage.ToLower();

                if (dict != null && dict.TryGetValue(myLanguage, out obj) == true)
                {
                    // Check to see if we got any dynamic splash images.
                    object imagesObj = null;
                    // The direct cast throws if the language entry is not an object, and this line
                    // is outside the try below.
                    Dictionary<string, object> dictObj = (Dictionary<string, object>)obj;
                    if ((dictObj != null) && dictObj.TryGetValue(@"dynamicsplashimages", out imagesObj) == true)
                    {
                        try
                        {
                            // Convert it to a list of strings.
                            System.Collections.ArrayList obj1 = (System.Collections.ArrayList)imagesObj;
                            // Any non-string element makes the cast throw; that is logged and
                            // files stays null.
                            files = Enumerable.ToList(obj1.Cast<string>());
                        }
                        catch (Exception theE)
                        {
                            HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "DynamicSplashJsonParser::GetDynamicSplashFiles()", theE.Message);
                        }
                    }
                }
            }
            // An empty image array counts as no files, the same as a missing language.
            return (files != null && files.Count > 0);
        }

        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetServerName()
        {
            return ParseValueUsingRegex(_json, "siteroot");
        }

        /// <summary>
        /// Gets the dynamic splash link.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetDynamicSplashLink()
        {
            return ParseValueUsingRegex(_json, "dynamicsplashlink");
        }

        /// <summary>
        /// Parses the value using regex.
        /// </summary>
        /// <param name="parseString">The parse string.</param>
        /// <param name="nameToFind">The name to find.</param>
        /// <returns>System.String.</returns>
        public static string ParseValueUsingRegex(string parseString, string nameToFind)
        {
            string retValue = string.Empty;

            if ((string.IsNullOrWhiteSpace(parseString) == false) && (string.IsNullOrWhiteSpace(nameToFind) == false))
            {
                // Regex: (siteroot"\s*:\s*")(?<theValue>.*?)("\s*,), passed with RegOptions.IgnoreCase | RegOptions.Multiline 
                // Ex: "siteroot" // siteroot" : " SERVERSHOULDREPLACETHIS "  ,
                StringBuilder sb = new StringBuilder(@"(%ReplaceNameHere%""\s*:\s*"")(?<theValue>.*?)(""\s*,)");
                // nameToFind is inserted as raw pattern text, so any regex metacharacters in it
                // take effect.
                sb.Replace("%ReplaceNameHere%", nameToFind);
                // The value ends at the first quote followed by an optional space and a comma, so
                // a property that is last in its object (no trailing comma) is not found.
                Regex theRegEx = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Multiline);
                Match theMatch = theRegEx.Match(parseString);
                if (theMatch.Success == true)
                {
                    // The value is returned as written, including any spaces just inside the
                    // quotes.
                    retValue = theMatch.Groups["theValue"].Value;
                }
            }
            return retValue;
        }
    }
}
