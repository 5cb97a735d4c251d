using System.Threading;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;

namespace IXVEVO.Models.Cancellation
{
    /// <summary>
    ///  Port of CancellationSource exposed as a Object wrapper
    /// </summary>
    public sealed class CancelTokenSource : DisposableBase, ICancelTokenSource
    {
        private CancellationTokenSource _tokeSource;

        private ICancelToken _cancelToken;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CancelTokenSource()
        {
            _tokeSource = new CancellationTokenSource();
            // The wrapper is created once, so Token always returns the same ICancelToken instance
            // for this source.
            _cancelToken = new CancelToken(_tokeSource.Token);
        }

        /// <summary>
        /// Returns the cancelation status
        /// </summary>
        public bool IsCancellationRequested
        {
            get
            {
                return _tokeSource.IsCancellationRequested;
            }
        }

        /// <summary>
        /// The cancel token
        /// </summary>
        public ICancelToken Token
        {
            get { return _cancelToken; }
        }

        /// <summary>
        ///  Sets the <see cref="ICancelToken"/> Cancellation flags
        /// </summary>
        public void Cancel()
        {
            // Calling this after the object is disposed throws ObjectDisposedException from the
            // underlying CancellationTokenSource.
            _tokeSource.Cancel();
        }

        /// <summary>
        /// Release any operating system resource
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // This runs only from Dispose(). DisposableBase does not call it from the finalizer.
            _tokeSource.Dispose();
        }
    }
}
