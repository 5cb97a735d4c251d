/*
 * Subscribes and unsubscribes observers; IsObservered reports whether it is being observed.
 */
namespace IXVEVO.Models.Observe.Interfaces
{
    public interface IHPObservable<T>
    {
        bool IsObservered { get; }

        void Subscribe(IHPObserver<T> observer);

        void Unsubscribe(IHPObserver<T> observer);
    }
}
