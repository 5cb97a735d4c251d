/*
 * Network delivery service limited to three active end points. It accepts a job when any network
 * adapter is connected, not only one that reaches the delivery address. A subclass builds each end
 * point synchronously from the delivery's attributes.
 */
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    public abstract class JetAdvantageDeliveryService : NetworkDeliveryService
    {
        const uint MAX_ACTIVE_ENDPOINTS = 3;

        public JetAdvantageDeliveryService(INetworkConnectivityService connectivityService)
            : base(connectivityService, MAX_ACTIVE_ENDPOINTS)
        {
            // Runs after the base constructor has set this to true, so CanDeliverJob falls through
            // to IsNetworkAdapterReady.
            ValidateDeliveryAddressWithNetwork = false;
        }

        public override async Task<IEndPoint<IEvent>> CreateEndPointAsync(IContentJobDelivery<IEvent> delivery,
            ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(delivery, "delivery");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            // Task.Delay(0) is already complete, so the rest of the method runs synchronously.
            await Task.Delay(0);

            // When cancellation was requested, no end point is built and null is returned.
            return (cancelToken.IsCancellationRequested)
                ? null
                : CreateEndPointFromAttributes(delivery.Attributes);
        }

        protected abstract IEndPoint<IEvent> CreateEndPointFromAttributes(IDeliveryAttributes attributes);
    }
}
