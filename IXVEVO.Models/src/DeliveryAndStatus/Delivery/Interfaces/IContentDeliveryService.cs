/*
 * Declares the DeliveryState values a job delivery reports, and the service contract that creates
 * an end point for a delivery, connects to it, waits on it, disconnects it and releases it. The
 * service also checks whether a job's attributes can be delivered.
 */
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using System.Threading.Tasks;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    /// <summary>
    /// Values run from 0 to 17 in declaration order, so Initializing is the value of any unset
    /// DeliveryState field.
    /// </summary>
    public enum DeliveryState
    {
        Initializing,
        Unknown,
        Processing,
        Sending,
        SendComplete,
        Error,
        Canceling,
        Canceled,
        Completed,
        Paused,
        Shutdown,
        Resuming,
        Offline,
        Ready,
        Aborted,
        Reading,
        ReadComplete,
        NeedsAssistance
    }

    public interface IContentDeliveryService
    {
        uint MaxActiveEndPoints { get; }

        // Used to roll job event status to delivery endpoint
        Task<bool> UpdateDeliveryEndPointStateAsync(IEndPoint<IEvent> endPoint, ICancelToken cancelToken, int timeout);

        Task<IEndPoint<IEvent>> CreateEndPointAsync(IContentJobDelivery<IEvent> delivery, ICancelToken cancelToken);

        /// <summary>
        /// Returns void, so it blocks the caller rather than handing back a Task.
        /// </summary>
        void WaitForEndPointReadyOrCancel(IEndPoint<IEvent> endPoint, ICancelToken cancelToken);

        void Disconnect(IEndPoint<IEvent> endPoint);

        Task<bool> ConnectAsync(IEndPoint<IEvent> endPoint, ICancelToken cancelToken);

        bool CanDeliverJob(IDeliveryAttributes attributes);

        void ReleaseEndPoint(IEndPoint<IEvent> endPoint);
    }
}
