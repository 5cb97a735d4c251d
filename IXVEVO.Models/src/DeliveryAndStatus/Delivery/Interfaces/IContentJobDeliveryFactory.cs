/*
 * Builds a job delivery from a parsed job configuration, a cancel token and a paused state. It
 * also builds the delivery attributes for a configuration, the type the delivery service factory
 * takes.
 */
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    public interface IContentJobDeliveryFactory : IFactory
    {
        IContentJobDelivery<IEvent> CreateJobDelivery(
            IJobConfiguration jobConfig, ICancelToken cancelToken,
            DeliveryPausedState deliveryPausedState);

        IDeliveryAttributes CreateDeliveryAttributes(IJobConfiguration jobConfig);
    }
}
