using System;

namespace IXVEVO.Models.Core.Vocabulary
{
    /// <summary>
    /// Provides a class of all known file extensions
    /// </summary>
    public static class FileExtensions
    {
        #region Known mime formats

        /// <summary>
        /// File extension for Word 97-2003 File
        /// </summary>
        public const string DOC = "doc";

        /// <summary>
        /// File extension for Word 2007 or 2010 Files
        /// </summary>
        public const string DOCX = "docx";

        /// <summary>
        /// File extension for PDF File
        /// </summary>
        public const string PDF = "pdf";

        /// <summary>
        /// File extension for Powerpoint 97-2003 File
        /// </summary>
        public const string PPT = "ppt";

        /// <summary>
        /// File extension for Powerpoint 2007 or 10 Files
        /// </summary>
        public const string PPTX = "pptx";

        /// <summary>
        /// XPS Document
        /// </summary>
        public const string OXPS = "oxps";

        /// <summary>
        /// File extension for RTF File
        /// </summary>
        public const string RTF = "rtf";

        /// <summary>
        /// File extension for Excel 97-2003 File
        /// </summary>
        public const string XLS = "xls";

        /// <summary>
        /// File extension for Excel 2007 or 10 Files
        /// </summary>
        public const string XLSX = "xlsx";

        /// <summary>
        /// File extension for Microsoft XML Paper Specification
        /// </summary>
        public const string XPS = "xps";

        #endregion

        // ===========================================================
        //  Document formats
        // ===========================================================
        #region UPD file formats

        /// <summary>
        /// Microsoft XML Paper Specification
        /// </summary>
        public const string HPXPS = "hpxps";

        /// <summary>
        /// Print Ready PCLm File, should be a paginated PCLm created for print
        /// </summary>
        public const string HPPCLM = "pclm";

        /// <summary>
        /// File extension for PostScript File
        /// </summary>
        public const string HPPS = "hpps";

        /// <summary>
        /// File extension for High Performance PCL XL format
        /// </summary>
        public const string HPPCLXL = "hppclxl";

        /// <summary>
        /// High performance PCL5C format
        /// </summary>
        public const string HPPCL5C = "hppcl5c";

        /// <summary>
        /// High performance PCL5E format
        /// </summary>
        public const string HPPCL5E = "hppcl5e";

        /// <summary>
        /// File extension for Data can be either in PCL5 or PCL6 format
        /// </summary>
        public const string HPPCL = "hppcl";

        #endregion

        // ===========================================================
        // Image formats
        // ===========================================================
        #region Image formats

        /// <summary>
        /// File extension for Windows bitmap file
        /// </summary>
        public const string BMP = "bmp";

        /// <summary>
        /// File extension for GIF file
        /// </summary>
        public const string GIF = "gif";

        /// <summary>
        /// File extension for a JPEG file
        /// </summary>
        public const string JPG = "jpg";

        /// <summary>
        /// File extension for a JPEG file
        /// </summary>
        public const string JPEG = "jpeg";

        /// <summary>
        /// File extension for a PNG file
        /// </summary>
        public const string PNG = "png";

        /// <summary>
        /// File extension for a TIF file
        /// </summary>
        public const string TIF = "tif";

        /// <summary>
        /// File extension for a TIF file
        /// </summary>
        public const string TIFF = "tiff";

        /// <summary>
        /// File extension for Image file format WG
        /// </summary>
        public const string PWG = "pwg";
        #endregion

        // ===========================================================
        // Werpage formats
        // ===========================================================
        #region HTML fomrats

        /// <summary>
        /// File extension for HTM file
        /// </summary>
        public const string HTM = "htm";

        /// <summary>
        /// File extension for HTML file
        /// </summary>
        public const string HTML = "html";

        #endregion

        // ===========================================================
        // Text formats
        // ===========================================================

        /// <summary>
        /// File extension for Text file
        /// </summary>
        public const string TXT = "txt";

        /// <summary>
        /// File extension for XML file
        /// </summary>
        public const string XML = "xml";

        /// <summary>
        /// File extension for 'dot'
        /// </summary>
        public const string DOT = ".";

        /// <summary>
        /// Adds a 'dot' before a file entension if needed.
        /// </summary>
        /// <param name="extension">The file extension provided</param>
        /// <returns>the correct file extension</returns>
        public static string Dot(string extension)
        {
            // Null or empty gives an empty string, not a lone dot. Whitespace is not treated as
            // empty, so "  " becomes ".  ".
            if (string.IsNullOrEmpty(extension))
            {
                return string.Empty;
            }

            // Only one leading dot is checked, and an extension that already has one is returned
            // unchanged. So Dot(".pdf") and Dot("pdf") both give ".pdf", and "..pdf" stays as it
            // is.
            if (extension.StartsWith(DOT, StringComparison.CurrentCulture))
            {
                return extension;
            }

            // The extension constants in this class are stored without a dot. Example: Dot(PDF)
            // gives ".pdf", and Dot(HPPCLM) gives ".pclm".
            return DOT + extension;
        }
    }
}
