/*
 * A seekable, asynchronous byte source read under a cancel token. Seek takes a
 * System.IO.SeekOrigin and returns a long position.
 */
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;

namespace IXVEVO.Models.Streams.Interfaces
{
    public interface IDataReadStream
    {
        bool ReadDone { get; }

        long Seek(long offset, SeekOrigin origin);

        /// <summary>
        /// /// Return 0 when read is done
        /// </summary>
        Task<int> ReadAsync(byte[] buffer, int offset, int count, ICancelToken cancelToken);
    }
}
