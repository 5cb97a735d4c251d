/*
 * Pairs a job configuration with a property bag of options, the input that CanDeliverJob and the
 * service factory take.
 */
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Properties.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    public interface IDeliveryAttributes
    {
         IPropertyBag Properties { get; }

         IJobConfiguration JobConfig { get; } 
    }
}
