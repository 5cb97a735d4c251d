using System.Collections.Generic;

namespace IXVEVO.Models.Core.Vocabulary
{
    /// <summary>
    /// Maps a document mime type (see PrintTicketMimeTypes.ToDocMimeType) to the UPD file extension.
    /// </summary>
    public static class FileExtensionMimeTypeMapper
    {
        private static readonly Dictionary<string, string> Mapping = new Dictionary<string, string>()
        {
            { "application/xps", FileExtensions.HPXPS },
            { "application/postscript", FileExtensions.HPPS },
            { "application/pclm", FileExtensions.HPPCLM },
            { "application/pdf", FileExtensions.PDF },
            { "application/vnd.hp-PCL5c", FileExtensions.HPPCL5C },
            { "application/vnd.hp-PCL5e", FileExtensions.HPPCL5E },
            { "application/vnd.hp-PCLXL", FileExtensions.HPPCLXL },
            { "application/vnd.hp-PCL", FileExtensions.HPPCL }
        };

        /// <summary>
        /// Returns the file extension (without dot) for a document mime type, or "" when unknown.
        /// </summary>
        public static string GetFileExtension(string docMimeType)
        {
            string extension;
            return docMimeType != null && Mapping.TryGetValue(docMimeType, out extension) ? extension : string.Empty;
        }
    }
}
