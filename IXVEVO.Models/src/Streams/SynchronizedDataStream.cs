/*
 * Pairs one reader and, unless the stream is read-only, one writer over the same underlying stream
 * and a shared StreamState. The writer appends under a lock on the stream, then signals the state
 * so that a waiting reader wakes; WriteDone marks the state complete so reads can end. In
 * read-only mode both the state and the writer are null, so the reader treats the stream as
 * complete and GetWriteStream gives null. The factory wraps either a new memory stream for writing
 * or a given source, naming it by its file path when it is a FileStream and by its MIME type
 * otherwise.
 */
namespace IXVEVO.Models.Streams
{
    using Cancellation.Interfaces;
    using Interfaces;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// One stream that a writer fills while a reader, with a position of its own, reads what has
    /// arrived: the pipe between a filter and the next stage.
    /// </summary>
    public class SynchronizedDataStream : ISynchronizedDataStream
    {
        private readonly Stream _stream;
        private readonly StreamState _state;
        private readonly DisposableDataReadStream _reader;
        private readonly DataWriteStream _writer;

        public SynchronizedDataStream(string mimeType, string name, Stream stream, bool readOnly)
        {
            MimeType = mimeType;
            Name = name;
            _stream = stream;
            _state = readOnly ? null : new StreamState();
            _reader = new DisposableDataReadStream(stream, _state);
            _writer = readOnly ? null : new DataWriteStream(stream, _state);
        }

        public string MimeType { get; private set; }

        public string Name { get; private set; }

        public IDataReadStream GetReadStream()
        {
            return _reader;
        }

        public IDataWriteStream GetWriteStream()
        {
            return _writer;
        }

        /// <summary>
        /// Closes the underlying stream, which the reader and the writer share.
        /// </summary>
        public void Dispose()
        {
            _stream.Dispose();
        }

        /// <summary>
        /// Only appends, always at the end of the stream, whatever the reader's position.
        /// </summary>
        private class DataWriteStream : DataStream, IDataWriteStream
        {
            public DataWriteStream(Stream stream, StreamState streamState) : base(stream, streamState)
            {
            }

            public Task WriteAsync(byte[] buffer, int count, ICancelToken cancelToken)
            {
                lock (_data)
                {
                    long length = _data.Length;
                    _data.Seek(0, SeekOrigin.End);
                    _data.Write(buffer, 0, count);
                    _data.Flush();
                    // Passes the length before and after the write to the base check. For example,
                    // 100 bytes plus a write of 20 gives 100, 100, 120, 120.
                    ValidateExpectedStreamState(length, length, length + count, length + count);
                }
                // Signalled after the lock is released, so a reader it wakes can take the lock at
                // once.
                _streamState.DataWritten();
                // The write has already finished synchronously, so the returned task is complete.
                return Task.FromResult(0);
            }

            public void WriteDone()
            {
                // The Complete setter also sets the state's event, waking a waiting reader so it
                // can finish once it passes the last byte.
                _streamState.Complete = true;
            }
        }
    }

    /// <summary>
    /// Creates synchronized streams, over memory or over a given stream.
    /// </summary>
    public class SynchronizedDataStreamFactory : IDataStreamFactory
    {
        public Type FactoryType
        {
            get { return typeof(ISynchronizedDataStream); }
        }

        public ISynchronizedDataStream CreateDataStream(string mimeType, string name)
        {
            return new SynchronizedDataStream(mimeType, name, new MemoryStream(), false);
        }

        public ISynchronizedDataStream CreateDataStreamFromSource(string mimeType, Stream source, bool readOnly)
        {
            return new SynchronizedDataStream(mimeType, source is FileStream ? ((FileStream)source).Name : mimeType, source, readOnly);
        }
    }
}
