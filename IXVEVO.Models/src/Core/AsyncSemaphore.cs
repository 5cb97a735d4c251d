/*
 * Hands out a fixed number of slots to asynchronous callers and queues the rest in arrival order.
 * WaitAsync takes a free slot at once or enqueues a pending task. Release passes its slot straight
 * to the oldest waiter, and raises the count only when none are queued. One lock over the queue
 * guards both the queue and the count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Models.Core
{
    public class AsyncSemaphore
    {
        private readonly Task _completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private int _currentCount;

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new System.ArgumentOutOfRangeException("initialCount");
            }

            _currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_currentCount > 0)
                {
                    --_currentCount;
                    return _completed;
                }

                var waiter = new TaskCompletionSource<bool>();
                _waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waiters)
            {
                if (_waiters.Count > 0)
                {
                    toRelease = _waiters.Dequeue();
                }
                else
                {
                    ++_currentCount;
                }
            }
            if (toRelease != null)
            {
                // Completed outside the lock, since the waiter's continuations may run inline on
                // this thread.
                toRelease.SetResult(true);
            }
        }
    }
}
