/*
 * Builds an IContentDeliveryService from a job's delivery attributes and a cancel token.
 */
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    public interface IContentDeliveryServiceFactory : IFactory
    {
        IContentDeliveryService CreateDeliveryService(IDeliveryAttributes attributes, ICancelToken cancelToken);
    }
}
