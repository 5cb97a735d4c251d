using System.Threading;

using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Keeps track of reasons objects need to stay alive.
    /// </summary>
    public class KeepAlive : IKeepAlive
    {
        /// <summary>
        /// Number of references keeping a object alive.
        /// </summary>
        public long ReferenceCount
        {
            get
            {
                return _refCount;
            }
        }

        /// <summary>
        /// Is the object kept alive?
        /// </summary>
        public bool KeepObjectAlive
        {
            get
            {
                // True while at least one increment is not yet matched by a decrement.
                return this.ReferenceCount > 0;
            }
        }

        /// <summary>
        /// Add a reason for keeping an object alive.
        /// </summary>
        /// <returns>Current number of references keeping the object alive.</returns>
        public long IncrementKeepAlive()
        {
            // The increment is atomic, so concurrent callers each get a distinct resulting count.
            return Interlocked.Increment(ref _refCount);
        }

        /// <summary>
        /// Remove a reason for having an object kept alive.
        /// </summary>
        /// <returns>Current number of references keeping the object alive.</returns>
        public long DecrementKeepAlive()
        {
            long refCount = Interlocked.Decrement(ref _refCount);
            // Decrementing from zero throws. Each decrement must match an earlier increment.
            if (refCount < 0)
            {
                throw new System.InvalidOperationException("Invalid decrement of the keep alive reference counter");
            }
            return refCount;
        }

        private long _refCount;
    }
}
