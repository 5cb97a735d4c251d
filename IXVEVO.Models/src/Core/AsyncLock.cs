using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using IXVEVO.Models.Cancellation.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Mutual exclusion that can be held across an await. It is a one-slot AsyncSemaphore, and the
    /// Releaser from LockAsync frees the slot when disposed.
    /// </summary>
    public class AsyncLock
    {
        // ===========================================================
        // Private Attributes
        // ===========================================================
        private readonly Task<Releaser> _releaser;

        private readonly AsyncSemaphore _semaphore;

        // ===========================================================
        // Constructor's
        // ===========================================================
        /// <summary>
        /// Constructs an <see cref="AsyncLock"/>
        /// </summary>
        public AsyncLock()
        {
            _semaphore = new AsyncSemaphore(1);
            // Cached completed task handed out whenever the lock is free, so the uncontended path
            // creates no new task. Each awaiter gets its own copy of the Releaser struct.
            _releaser = Task.FromResult(new Releaser(this));
        }

        // ===========================================================
        // public methods
        // ===========================================================

        /// <summary>
        /// Try to take the lock
        /// </summary>
        /// <param name="cancelToken">the token for the cancellation <see cref="ICancelToken"/></param>
        /// <returns></returns>
        public Task<Releaser> LockAsync(ICancelToken cancelToken = null)
        {
            lock (this)
            {
                var waitTask = _semaphore.WaitAsync();
                // On the free path, WaitAsync has already taken the slot. On the contended path,
                // the continuation builds the Releaser once the slot is passed over.
                // ExecuteSynchronously runs it on the thread that releases.
                if (waitTask.IsCompleted)
                {
                    return _releaser;
                }

                var lockTask = waitTask.ContinueWith((_, state) => new Releaser((AsyncLock)state), this, cancelToken == null ? CancellationToken.None : cancelToken.Token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                // A waiter cancelled before the slot reached it stays queued; the slot it is
                // handed later goes straight back.
                lockTask.ContinueWith(_ => waitTask.ContinueWith(__ => _semaphore.Release(), TaskContinuationOptions.ExecuteSynchronously), TaskContinuationOptions.OnlyOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
                return lockTask;
            }
        }

        /// <summary>
        /// Wraps releasing the semaphore to release a lock, designed to be 
        /// used in a using block. 
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Needs to be public because in used through public template class")]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "This CA suppression is ok since we will not be comparing releaser objects")]
        public struct Releaser : IDisposable
        {
            private AsyncLock _toRelease;
            private readonly object _locker;
            // ===========================================================
            // Constructor's
            // ===========================================================
            internal Releaser(AsyncLock toRelease)
            {
                _toRelease = toRelease;
                _locker = new object();
            }

            // ===========================================================
            // public methods
            // ===========================================================

            /// <summary>
            /// element of the using so that release will be executed once out of
            /// scope.
            /// </summary>
            public void Dispose()
            {
                lock (_locker)
                {
                    // Clearing the field makes a second Dispose of this same value do nothing.
                    if (_toRelease != null)
                    {
                        // This either puts the slot back or hands it straight to the oldest
                        // waiter.
                        _toRelease._semaphore.Release();
                        _toRelease = null;
                    }
                }
            }
        }
    }
}
