/*
 * Keeps one delivery service per delivery type in a dictionary, shared under a lock by concurrent
 * jobs and disposed with the factory. The public overload reads the type from the attributes and
 * passes it to the protected one, which looks it up or creates it.
 */
namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    using System.Collections.Generic;
    using IXVEVO.Models.Cancellation.Interfaces;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
    using IXVEVO.Models.Network;

    /// <summary>
    /// Gives every job of a delivery type the same service, kept for the life of the factory, so
    /// the service's end point limits hold across jobs.
    /// </summary>
    public class DeliveryServiceFactory : ContentDeliveryServiceFactory
    {
        private readonly Dictionary<string, IContentDeliveryService> _services = new Dictionary<string, IContentDeliveryService>();

        public override IContentDeliveryService CreateDeliveryService(IDeliveryAttributes attributes, ICancelToken cancelToken)
        {
            // The as-cast gives null when the type property is missing or is not a string, and the
            // factory then returns null.
            string serviceType = attributes.Properties.GetValue(JobDeliveryConstants.DELIVERY_TYPE) as string;
            return serviceType == null ? null : CreateDeliveryService(serviceType, cancelToken);
        }

        protected override IContentDeliveryService CreateDeliveryService(string serviceType, ICancelToken cancelToken)
        {
            IContentDeliveryService service;
            lock (_services)
            {
                // Only the one delivery type in this check is ever created; any other type that is
                // not already cached leaves service null.
                if (!_services.TryGetValue(serviceType, out service) && serviceType == JobDeliveryConstants.TYPE_JET_ADVANTAGE)
                {
                    service = new AssemblyJetAdvantageDeliveryService(new SystemNetworkConnectivityService());
                    _services.Add(serviceType, service);
                }
            }
            // A cancelled request gets null, but a service created during it stays cached for
            // later jobs.
            return cancelToken.IsCancellationRequested ? null : service;
        }

        protected override void DisposeManagedResources()
        {
            // Each cached service is disposed here.
            foreach (var service in _services.Values)
            {
                service.TryDisposeObject();
            }
        }
    }
}
