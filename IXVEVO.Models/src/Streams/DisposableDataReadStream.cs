/*
 * Gives a reader its own position over a stream that a writer may still be appending to. Seek and
 * ReadAsync both work under a lock on the shared stream, and each read first sets the stream's
 * Position from this reader's offset, so the writer's appends cannot move it. When no data lies
 * past the position, ReadAsync calls the base class's WaitForActivityOrCancel and polls again. It
 * stops when data arrives, when the stream is complete, or when the token is cancelled.
 */
namespace IXVEVO.Models.Streams
{
    using Cancellation.Interfaces;
    using Interfaces;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads a stream that a writer may still be filling, with a position of its own; with no
    /// StreamState the stream is taken as complete.
    /// </summary>
    public class DisposableDataReadStream : DataStream, IDisposableDataReadStream
    {
        /// <summary>
        /// This reader's offset into _data, kept apart from _data.Position; each read copies it
        /// into the stream under the lock.
        /// </summary>
        private long _position;

        public DisposableDataReadStream(Stream stream, StreamState streamState) : base(stream, streamState)
        {
        }

        public bool ReadDone { get; private set; }

        public long Seek(long offset, SeekOrigin origin)
        {
            lock (_data)
            {
                // Begin takes the offset as given, Current adds it to the last position, and End
                // adds it to the length. For example, with 100 bytes, Seek(-10, End) gives 90. The
                // result is kept even when it is negative or past the end.
                _position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _data.Length + offset;
                // Seeking back into the data, or seeking while the writer is still going, means
                // more can be read, so ReadDone is cleared. Seeking to or past the end of a
                // complete stream leaves ReadDone as it was.
                if (_position < _data.Length || !IsComplete)
                {
                    ReadDone = false;
                }
                return _position;
            }
        }

        public Task<int> ReadAsync(byte[] buffer, int offset, int count, ICancelToken cancelToken)
        {
            return Task.Run(() =>
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    // Read Complete before the data, so data written just before completion is read.
                    bool complete = IsComplete;
                    lock (_data)
                    {
                        if (_position < _data.Length)
                        {
                            // The writer seeks to the end for each write, so the position must be
                            // set again before every read.
                            _data.Position = _position;
                            int read = _data.Read(buffer, offset, count);
                            _position += read;
                            // Uses the completeness seen before the lock. If the writer completed
                            // after that check, ReadDone stays false here, and the next call
                            // returns 0 with ReadDone true.
                            ReadDone = complete && _position >= _data.Length;
                            return read;
                        }
                    }
                    if (complete)
                    {
                        ReadDone = true;
                        return 0;
                    }
                    WaitForActivityOrCancel(cancelToken);
                }
                // A cancelled read returns 0 without setting ReadDone, which tells it apart from
                // the end of a complete stream.
                return 0;
            });
        }

        public void Dispose()
        {
            _data.Dispose();
        }

        /// <summary>
        /// A null state is the read-only case, where the stream is already whole.
        /// </summary>
        private bool IsComplete
        {
            get { return _streamState == null || _streamState.Complete; }
        }
    }
}
