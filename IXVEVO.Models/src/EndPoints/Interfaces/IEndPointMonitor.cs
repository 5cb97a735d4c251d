/*
 * Watches end points and publishes events to observers, with start and stop called per end point.
 * Connection changes are reported to it through EndPointConnected and EndPointDisconnected.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;

namespace IXVEVO.Models.EndPoints.Interfaces
{
    public interface IEndPointMonitor<T> : IHPObservable<T>, IDisposable
        where T : IEvent
    {
        Task StartAsync(IEndPoint<IEvent> endPoint);

        void Stop(IEndPoint<IEvent> endPoint);

        bool IsRunning();

        UInt32 SetUpdateInterval(UInt32 updateInterval);

        void PauseMonitor(bool pause);

        void EndPointConnected(IEndPoint<IEvent> endPoint);

        void EndPointDisconnected(IEndPoint<IEvent> endPoint);
    }
}
