/*
 * An async byte sink: WriteAsync takes a buffer and a count but no offset, and WriteDone signals
 * that writing has ended.
 */
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;

namespace IXVEVO.Models.Streams.Interfaces
{
    public interface IDataWriteStream
    {
        Task WriteAsync(byte[] buffer, int count, ICancelToken cancelToken);

        void WriteDone();
    }
}
