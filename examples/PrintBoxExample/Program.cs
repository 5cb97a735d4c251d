// The models library's example: delivers each job folder dropped into the Print Box and prints
// every state its job goes through. Ctrl+C stops it.
using System;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Observe.Interfaces;

namespace PrintBoxExample
{
    public class Program : IHPObserver<IEvent>
    {
        public static void Main()
        {
            new ContentFactorySingleton();
            var manager = new ContentJobManager(new ContentJobQueue()) { DeliveryPausedState = DeliveryPausedState.NotPaused };
            // Observers are held weakly, so the printer is kept alive here.
            var printer = new Program();
            manager.JobQueue.Subscribe(printer);
            var monitor = new PrintBoxJobMonitor(manager);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                manager.Shutdown();
            };
            Console.WriteLine("Watching the Print Box: " + monitor.JobsDirectory);
            manager.StartAsync(monitor).Wait();
            GC.KeepAlive(printer);
        }

        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            var jobState = value as JobStateEvent;
            if (jobState != null)
            {
                Console.WriteLine("{0:T} {1}: {2}", DateTime.Now, jobState.TypedSource.JobConfiguration.JobName, jobState.State);
            }
        }

        public void OnCompleted(IHPObservable<IEvent> observable) { }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            Console.WriteLine("error: " + error.Message);
        }
    }
}
