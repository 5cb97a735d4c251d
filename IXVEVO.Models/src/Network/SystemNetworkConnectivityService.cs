/*
 * Maps the machine's network interfaces to the engine's adapter model: type from the interface
 * kind, state from its operational status and gateways. Listing adapters also updates the shared
 * availability flag. Adapters can be found by IP address or host name, and a wait completes on the
 * next address change or on cancellation.
 */
namespace IXVEVO.Models.Network
{
    using Cancellation.Interfaces;
    using Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The machine's network adapters, read through System.Net.NetworkInformation.
    /// </summary>
    public class SystemNetworkConnectivityService : NetworkConnectivityService
    {
        public override List<INetworkAdapter> GetAdapters()
        {
            List<INetworkAdapter> adapters = NetworkInterface.GetAllNetworkInterfaces().Select(ToAdapter).ToList();
            // Every listing refreshes the availability flag as a side effect: it is true when any
            // adapter counts as connected.
            _isAvailable = adapters.Any(IsConnected);
            return adapters;
        }

        public override INetworkAdapter GetAdapterFromIpAddress(IPAddress address)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // A loopback address matches any loopback interface; any other address must equal
                // one of the interface's unicast addresses.
                if ((IPAddress.IsLoopback(address) && nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    nic.GetIPProperties().UnicastAddresses.Any(unicast => unicast.Address.Equals(address)))
                {
                    return ToAdapter(nic);
                }
            }
            return null;
        }

        public override INetworkAdapter GetAdapterFromHostName(string hostName)
        {
            // Tries each resolved address in turn and returns the first local adapter, or null;
            // resolution errors from Dns propagate.
            return Dns.GetHostAddresses(hostName).Select(GetAdapterFromIpAddress).FirstOrDefault(adapter => adapter != null);
        }

        public override async Task<bool> WaitForNetworkAddressChangeAsync(INetworkAdapter adapter, ICancelToken cancelToken)
        {
            var changed = new TaskCompletionSource<bool>();
            // TrySetResult lets only the first of an address change or a cancellation decide the
            // result.
            NetworkAddressChangedEventHandler handler = (sender, e) => changed.TrySetResult(true);
            NetworkChange.NetworkAddressChanged += handler;
            // A token that is already cancelled runs the callback at once, so the wait returns
            // false straight away.
            using (cancelToken.Token.Register(() => changed.TrySetResult(false)))
            {
                bool result = await changed.Task;
                // Unsubscribed after either outcome, so the static event does not keep the handler
                // alive.
                NetworkChange.NetworkAddressChanged -= handler;
                return result;
            }
        }

        /// <summary>
        /// The first connected adapter, a non-loopback one if there is one.
        /// </summary>
        public INetworkAdapter GetConnectedAdapter()
        {
            // OrderBy is stable and false sorts before true, so connected non-loopback adapters
            // come first in their original order. For example, loopback then Ethernet gives
            // Ethernet.
            return GetAdapters().Where(IsConnected).OrderBy(adapter => adapter.Type == NetworkType.Loopback).FirstOrDefault();
        }

        private static bool IsConnected(INetworkAdapter adapter)
        {
            return adapter.State == NetworkConnectionState.ConnectedLocalAccess || adapter.State == NetworkConnectionState.ConnectedInternetAccess;
        }

        private static INetworkAdapter ToAdapter(NetworkInterface nic)
        {
            // Any interface kind other than loopback or wireless, such as a tunnel, is treated as
            // wired Ethernet.
            NetworkType type = nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ? NetworkType.Loopback :
                nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? NetworkType.Wireless : NetworkType.WiredEthernet;
            // Linux reports "unknown" for interfaces such as loopback that are in fact up.
            NetworkConnectionState state = NetworkConnectionState.Disconnected;
            if (nic.OperationalStatus == OperationalStatus.Up || nic.OperationalStatus == OperationalStatus.Unknown)
            {
                // A gateway address is taken as a sign of internet access; an interface without
                // one gets local access only.
                state = nic.GetIPProperties().GatewayAddresses.Count > 0 ? NetworkConnectionState.ConnectedInternetAccess : NetworkConnectionState.ConnectedLocalAccess;
            }
            // An empty Id falls back to the name, so the adapter always has an identifier.
            return new NetworkAdapter(state, type, nic.Name, string.IsNullOrEmpty(nic.Id) ? nic.Name : nic.Id);
        }
    }
}
