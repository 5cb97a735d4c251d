using System;

using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Provides a basic implementation of the <see cref="IDisposable"/> interface.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        // ===========================================================
        // Private Attributes
        // ===========================================================
        private readonly object _lockObj;

        // ===========================================================      
        // Protected Properties
        // ===========================================================
        /// <summary>
        /// gets a value indicating whether the object has be disposed
        /// </summary>
        protected bool Disposed { get; private set; }

        // ===========================================================
        // Constructor's
        // ===========================================================
        /// <summary>
        /// Constructor - Protected to ensure only derived
        /// </summary>
        protected DisposableBase()
        {
            // This lock object belongs to one instance and guards the dispose sequence, so the two
            // cleanup hooks and the flag change together.
            _lockObj = new object();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DisposableBase()
        {
            // The finalizer passes false, so only DisposeUnmanagedResources runs on this path.
            Dispose(false);
        }

        // ===========================================================
        // public methods
        // ===========================================================
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is taken off the queue and cannot run it
            // again.
            GC.SuppressFinalize(this);
        }

        // ===========================================================
        // protected methods
        // ===========================================================

        /// <summary>
        /// Derivied class to implemente Dispose
        /// </summary>
        /// <param name="disposing"><b>true</b> if disposing, <b>false</b>
        /// otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here without calling either cleanup hook again.
            if (this.Disposed)
            {
                return;
            }

            lock (_lockObj)
            {
                // Managed cleanup runs only when Dispose() is called directly. From the finalizer,
                // other managed objects may already have been finalized.
                if (disposing)
                {
                    DisposeManagedResources();
                }

                // Unmanaged cleanup runs on both paths, whether the call comes from Dispose() or
                // from the finalizer.
                DisposeUnmanagedResources();

                // Set Disposed flag
                this.Disposed = true;
            }
        }

        /// <summary>
        /// clean up unmanaged resource
        /// </summary>
        protected virtual void DisposeUnmanagedResources() { }

        /// <summary>
        /// clean up managed resource(s)
        /// </summary>
        protected virtual void DisposeManagedResources() { }
    }

}
