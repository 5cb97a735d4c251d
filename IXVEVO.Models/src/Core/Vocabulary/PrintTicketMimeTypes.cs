using System.Collections.Generic;

namespace IXVEVO.Models.Core.Vocabulary
{
    /// <summary>
    /// Collection of knwon print ticket mimes
    /// </summary>
    public static class PrintTicketMimeTypes
    {
        // ===========================================================
        // Constants Values
        // ===========================================================
        /// <summary>
        /// XPS print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_XPS = "psk:XPS";

        /// <summary>
        /// PostScript print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_POST_SCRIPT = "psk:PostScript";

        /// <summary>
        /// PCLm print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PCLM = "hpps:application-PCLmS";

        /// <summary>
        /// PDF print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PDF = "hpps:application-pdf";

        /// <summary>
        /// PCL5c print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PCL5C = "psk:PCL5c";

        /// <summary>
        /// PCL5e print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PCL5E = "psk:PCL5e";

        /// <summary>
        /// PCL XL print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PCLXL = "psk:PCL-XL";

        /// <summary>
        /// PCL print ticket mime format
        /// </summary>
        public const string HP_PRINT_TICKET_PCL = "psk:PCL";

        // ===========================================================
        // Private Attributes
        // ===========================================================
        private static readonly Dictionary<string, string> Mapping = new Dictionary<string, string>()
        {
            { HP_PRINT_TICKET_XPS, "application/xps"},
            { HP_PRINT_TICKET_POST_SCRIPT, "application/postscript"},
            { HP_PRINT_TICKET_PCLM, "application/pclm"},
            { HP_PRINT_TICKET_PDF, "application/pdf"},
            { HP_PRINT_TICKET_PCL5C, "application/vnd.hp-PCL5c"},
            { HP_PRINT_TICKET_PCL5E, "application/vnd.hp-PCL5e"},
            { HP_PRINT_TICKET_PCLXL, "application/vnd.hp-PCLXL"},
            { HP_PRINT_TICKET_PCL, "application/vnd.hp-PCL"}
        };

        // ===========================================================
        // public methods
        // ===========================================================
        /// <summary>
        /// Given a print ticket mime type returns a document mime type
        /// </summary>
        /// <param name="ptMimeType">the print ticket mime</param>
        /// <returns>the doc mime</returns>
        public static string ToDocMimeType(string ptMimeType)
        {
            // An unknown print ticket type gives an empty string rather than an exception.
            string docMime = "";
            try
            {
                // The lookup is case-sensitive: "psk:XPS" maps to "application/xps", but "psk:xps"
                // gives an empty string. A null argument throws ArgumentNullException, which is
                // not caught here.
                docMime = Mapping[ptMimeType];
            }
            catch (KeyNotFoundException)
            {
                //OK
            }

            return docMime;
        }
    }
}
