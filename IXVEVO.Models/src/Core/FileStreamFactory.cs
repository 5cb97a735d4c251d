using System.IO;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Opens job files: inputs seekable for reading, outputs created anew and shared for reading,
    /// since the next stage reads what is written.
    /// </summary>
    public class FileStreamFactory : StreamFactory
    {
        public override Stream CreateInputStream(string source)
        {
            return new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public override Stream CreateOutputStream(string source, bool writeOnly)
        {
            return new FileStream(source, FileMode.Create, writeOnly ? FileAccess.Write : FileAccess.ReadWrite, FileShare.ReadWrite);
        }
    }
}
