/*
 * Observer callbacks that, unlike IObserver<T>, also receive the observable that raised them.
 */
namespace IXVEVO.Models.Observe.Interfaces
{
    public interface IHPObserver<T> 
    {
        void OnCompleted(IHPObservable<T> observable);

        void OnError(System.Exception error, IHPObservable<T> observable);

        void OnNext(T value, IHPObservable<T> observable);
    }
}
