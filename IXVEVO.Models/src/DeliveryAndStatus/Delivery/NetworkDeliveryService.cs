/*
 * Decides whether a networked delivery can start and whether an end point's network is up, using
 * the connectivity service's adapter list. CanDeliverJob needs a non-empty address, a free end
 * point slot and no active end point at that address. It then checks the adapter that reaches the
 * address, or any adapter when ValidateDeliveryAddressWithNetwork is false.
 * UpdateDeliveryEndPointStateAsync marks an end point Ready only when its own adapter is
 * connected. An adapter counts as connected in the ConnectedLocalAccess or ConnectedInternetAccess
 * state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    public abstract class NetworkDeliveryService : ContentDeliveryService
    {
        protected NetworkDeliveryService(INetworkConnectivityService connectivityService, uint maxActiveEndPoints,
            bool restrictToOneActivePerAddress = false)
            : base(connectivityService, maxActiveEndPoints, restrictToOneActivePerAddress)
        {
            // Checking the adapter tied to the address is the default; a derived constructor can
            // clear it afterwards, as JetAdvantageDeliveryService does.
            ValidateDeliveryAddressWithNetwork = true;
        }

        public bool ValidateDeliveryAddressWithNetwork { get; set; }

        public override async Task<bool> UpdateDeliveryEndPointStateAsync(IEndPoint<IEvent> endPoint,
            ICancelToken cancelToken, int timeout)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");
            Validator.ThrowIfNull(cancelToken, "cancelToken");
            // A negative timeout throws ArgumentOutOfRangeException; zero is accepted.
            Validator.ThrowIfCondition<ArgumentOutOfRangeException>(timeout < 0);

            // The awaited task is already complete, so the method runs synchronously.
            await Task.Delay(0);

            bool returnValue = false;


            // Adapters are matched to the end point by Id; an end point with no NetworkAdapter
            // never matches, so the result is false.
            List<INetworkAdapter> connectedAdapters = ConnectivityService.GetAdapters();

            foreach (INetworkAdapter adapter in connectedAdapters)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    break;
                }
                else if (endPoint.NetworkAdapter != null && adapter.Id == endPoint.NetworkAdapter.Id)
                {
                    if ((adapter.State == NetworkConnectionState.ConnectedLocalAccess) ||
                        (adapter.State == NetworkConnectionState.ConnectedInternetAccess))
                    {
                        // Only the move to Ready is made here; if the matching adapter is not
                        // connected or cancellation stops the loop first, the state is left alone
                        // and false is returned.
                        endPoint.Status.State = EndPointState.Ready;
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        public override bool CanDeliverJob(IDeliveryAttributes attributes)
        {
            Validator.ThrowIfNull(attributes, "attributes");

            bool returnValue = false;
            // A stored value that is not a string makes this cast throw.
            string deliveryAddress = (string) attributes.Properties.GetValue(JobDeliveryConstants.ADDRESS);

            // Example: with the limit of three and three end points already active, the result is
            // false whatever the network state.
            if (!string.IsNullOrEmpty(deliveryAddress)
                && !ReachedMaxActiveEndPoints()
                && !AddressAlreadyActive(deliveryAddress))
            {
                if (ValidateDeliveryAddressWithNetwork)
                {
                    returnValue = IsAddressAdapterReady(deliveryAddress);
                }
                else
                {
                    returnValue = IsNetworkAdapterReady();
                }
            }

            return returnValue;
        }

        protected virtual bool IsAddressAdapterReady(string address)
        {
            bool returnValue = false;

            if (!string.IsNullOrEmpty(address))
            {
                // Any exception from resolving the address counts as not ready and yields false.
                try
                {
                    INetworkAdapter adapter = ConnectivityService.GetAdapterFromAddress(address);

                    // Only wired Ethernet or wireless adapters qualify, and only while connected
                    // with local or internet access.
                    returnValue = (adapter != null) &&
                                  ((adapter.Type == NetworkType.WiredEthernet ||
                                    adapter.Type == NetworkType.Wireless) &&
                                   ((adapter.State == NetworkConnectionState.ConnectedLocalAccess) ||
                                    (adapter.State == NetworkConnectionState.ConnectedInternetAccess)));
                }
                catch (Exception)
                {
                }
            }

            return returnValue;
        }

        protected virtual bool IsNetworkAdapterReady()
        {
            bool returnValue = false;

            // The first connected adapter of any type gives true; an empty list gives false.
            List<INetworkAdapter> adapters = ConnectivityService.GetAdapters();

            foreach (INetworkAdapter adapter in adapters)
            {
                if ((adapter.State == NetworkConnectionState.ConnectedInternetAccess) ||
                    (adapter.State == NetworkConnectionState.ConnectedLocalAccess))
                {
                    returnValue = true;
                    break;
                }
            }

            return returnValue;
        }
    }
}
