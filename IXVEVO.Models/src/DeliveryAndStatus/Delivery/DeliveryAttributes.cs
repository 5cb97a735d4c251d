/*
 * Pairs a job configuration with its own new, empty property bag, which delivery code reads
 * settings such as the destination address from.
 */
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Properties;
using IXVEVO.Models.Properties.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    public class DeliveryAttributes : IDeliveryAttributes
    {
        public DeliveryAttributes(IJobConfiguration jobConfig)
        {
            Properties = new PropertyBag();
            JobConfig = jobConfig;
        }

        public IPropertyBag Properties { get; private set; }

        public IJobConfiguration JobConfig { get; private set; }
    }
}
