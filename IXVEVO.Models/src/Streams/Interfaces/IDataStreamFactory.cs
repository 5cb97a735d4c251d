/*
 * Creates synchronized data streams by MIME type, either new and named or wrapped around an
 * existing Stream, optionally read-only.
 */
using System.IO;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.Streams.Interfaces
{
    public interface IDataStreamFactory : IFactory
    {
        ISynchronizedDataStream CreateDataStream(string mimeType, string name);

        ISynchronizedDataStream CreateDataStreamFromSource(string mimeType, Stream source, bool readOnly);
    }
}
