/*
 * Contracts for cancelling work: a disposable source that requests cancellation, and the token it
 * hands out, which exposes a wait handle and a CancellationToken.
 */
using System;
using System.Threading;

namespace IXVEVO.Models.Cancellation.Interfaces
{
    public interface ICancelToken
    {
        bool IsCancellationRequested { get; }

        bool CanCancel { get; }

        WaitHandle WaitHandle { get; }

        CancellationToken Token { get; }
    }

    public interface ICancelTokenSource : IDisposable
    {
        bool IsCancellationRequested { get; }

        ICancelToken Token { get; }

        void Cancel();
    }
}
