namespace IXVEVO.Models.Streams
{
    using Cancellation.Interfaces;
    using Core;
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Data stream base class
    /// </summary>
    public abstract class DataStream
    {
        /// <summary>
        /// The data
        /// </summary>
        protected Stream _data;

        /// <summary>
        /// The StreamState (optional)
        /// </summary>
        protected StreamState _streamState;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStream" /> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="streamState">The stream state.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        protected DataStream(Stream stream, StreamState streamState)
        {
            // The stream is required; the stream state may be null, in which case waiting is
            // skipped.
            Validator.ThrowIfNull(stream, nameof(stream));

            // The stream is stored directly and is not copied.
            _data = stream;
            // A null state means the stream is treated as already available.
            _streamState = streamState;
        }

        /// <summary>
        /// Wait for activity or cancel.
        /// </summary>
        /// <param name="cancelToken">Cancel token.</param>
        protected virtual void WaitForActivityOrCancel(ICancelToken cancelToken)
        {
            // Waits only while a state exists and is not complete; otherwise it returns at once.
            if (_streamState != null && !_streamState.Complete)
            {
                // Blocks until the stream starts or the token is cancelled, with no timeout; the
                // token must not be null when a state is set.
                WaitHandle.WaitAny(new WaitHandle[] { _streamState.StreamStartedEvent, cancelToken.WaitHandle });
            }
        }

        /// <summary>
        /// Validates the state of the expected stream.
        /// </summary>
        /// <param name="posBefore">The position before.</param>
        /// <param name="lenBefore">The length before.</param>
        /// <param name="posExpected">The expected position.</param>
        /// <param name="lenExpected">The expected length.</param>
        /// <exception cref="System.IO.InvalidDataException">Unexpected Stream state</exception>
        protected void ValidateExpectedStreamState(long posBefore, long lenBefore, long posExpected, long lenExpected)
        {
            // Both position and length have to match. For example, writing 10 bytes at position 0
            // of an empty stream should give position 10 and length 10.
            if (_data.Position != posExpected || _data.Length != lenExpected)
            {
                // The message lists the before, expected and actual values for position and
                // length.
                throw new InvalidDataException(string.Format(
                    "Unexpected Stream state: posBefore:{0} posExpected:{1} =? posAfter:{2}; lenBefore:{3} lenExpected:{4} =? lenAfter:{5}",
                    posBefore, posExpected, _data.Position, lenBefore, lenExpected, _data.Length));
            }
        }
    }
}
