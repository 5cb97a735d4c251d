/*
 * Creates, for each delivery, an end point whose type is known only at run time. The type name and
 * the destination name come from the delivery attributes. The end point is initialized with the
 * attributes and the connectivity service, and is given the machine's connected adapter when that
 * service is the system one.
 */
using System;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network;
using IXVEVO.Models.Network.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    /// <summary>
    /// Delivers to the end point type named by the delivery attribute JobDeliveryModule_t (an
    /// assembly-qualified IAssemblyEndPoint), created with the destination name (DESTNAME).
    /// </summary>
    public class AssemblyJetAdvantageDeliveryService : JetAdvantageDeliveryService
    {
        public AssemblyJetAdvantageDeliveryService(INetworkConnectivityService connectivityService)
            : base(connectivityService)
        {
        }

        protected override IEndPoint<IEvent> CreateEndPointFromAttributes(IDeliveryAttributes attributes)
        {
            // throwOnError is true, so a name that does not resolve throws here instead of giving
            // a null type.
            Type type = Type.GetType((string)attributes.Properties.GetValue(JobDeliveryConstants.DELIVERY_MODULE), true);
            // The type needs a constructor taking the destination name, and it must implement
            // IAssemblyEndPoint or this cast throws.
            var endPoint = (IAssemblyEndPoint)Activator.CreateInstance(type, attributes.Properties.GetValue(ContentDeliveryServiceConstants.SDK_DESTINATION_NAME));
            if (!endPoint.InitializeEndPoint(attributes, ConnectivityService))
            {
                throw new InvalidOperationException("The end point " + type + " did not initialize.");
            }
            // Any other connectivity service leaves the end point with a null adapter.
            var connectivity = ConnectivityService as SystemNetworkConnectivityService;
            endPoint.SetNetworkAdapter(connectivity != null ? connectivity.GetConnectedAdapter() : null);
            return (IEndPoint<IEvent>)endPoint;
        }
    }
}
