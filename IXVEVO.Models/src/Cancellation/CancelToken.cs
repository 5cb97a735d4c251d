using System.Threading;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;

namespace IXVEVO.Models.Cancellation
{
    /// <summary>
    /// Port of CancellationToken exposed as a Object wrapper
    /// </summary>
    public class CancelToken : ICancelToken
    {
        /// <summary>
        /// The token is held by value, and every property reads straight through to it, so this
        /// wrapper shows cancellation as soon as its source is cancelled.
        /// </summary>
        private CancellationToken _cancelToken;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="token">CancellationToken</param>
        public CancelToken(CancellationToken token)
        {
            Validator.ThrowIfNull(token, "token");

            _cancelToken = token;
        }

        /// <summary>
        /// Returns Cancellation state
        /// </summary>
        public bool IsCancellationRequested 
        {
            get
            {
                return _cancelToken.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Determines if the CancellationToken can be cancelled.
        /// </summary>
        public bool CanCancel
        {
            // CanBeCanceled is false for a token that has no source, such as
            // CancellationToken.None.
            get { return _cancelToken.CanBeCanceled; }
        }

        /// <summary>
        /// A Wait Handle to block to Cancellation
        /// </summary>
        public WaitHandle WaitHandle
        {
            get { return _cancelToken.WaitHandle; }
        }

        /// <summary>
        /// The CancellationToken
        /// </summary>
        public CancellationToken Token
        {
            get { return _cancelToken; }
        }
    }
}
