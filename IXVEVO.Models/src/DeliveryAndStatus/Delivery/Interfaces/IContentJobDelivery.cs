/*
 * One job's delivery exposes its attributes, end point, service type and destination. It reports a
 * DeliveryState with timestamps, accepts state operations and publishes events to observers.
 */
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Models.Streams.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using System.Threading.Tasks;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{

    public interface IContentJobDelivery<T> : IHPObservable<T>, IActionState<DeliveryState>, IStateOperation
        where T : IEvent
    {
        IDeliveryAttributes Attributes { get; }

        IEndPoint<IEvent> EndPoint { get; }

        string ServiceType { get; }

        string JobDestination { get; }

        DeliveryPausedState PausedState { get; }

        /// <summary>
        /// Being a uint, the byte total wraps to 0 past 4,294,967,295 in an unchecked context.
        /// </summary>
        uint TotalBytesSent { get; }

        Task<bool> DeliverAsync(IDataReadStream readStream, ICancelToken cancelToken);

        void WaitForPausedJobOrCancel(ICancelToken cancelToken);

        bool CanDeliverJob();
    }
}
