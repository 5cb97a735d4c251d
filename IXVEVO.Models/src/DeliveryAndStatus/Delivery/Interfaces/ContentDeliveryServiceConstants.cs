/*
 * Holds string keys for a destination address attribute and a destination name.
 */
namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    public class ContentDeliveryServiceConstants
    {
        public const string ATTRIBUTE_ADDRESS = "DestinationAddress";
        public const string SDK_DESTINATION_NAME = "DESTNAME";
    }
}
