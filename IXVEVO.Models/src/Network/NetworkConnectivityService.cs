/*
 * Base for services that report network availability and find network adapters. Derived classes
 * supply the adapter list and the lookups by IP address or host name. The shared methods build on
 * those: type filtering runs over the full adapter list, and a general address lookup sends the
 * string to the IP or host-name lookup.
 */
namespace IXVEVO.Models.Network
{
    using Core;
    using Interfaces;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// Network connectivity service
    /// </summary>
    /// <seealso cref="IXVEVO.Models.Network.Interfaces.INetworkConnectivityService" />
    public abstract class NetworkConnectivityService : INetworkConnectivityService
    {
        /// <summary>
        /// Starts false, so the network reports unavailable until a derived class sets this flag.
        /// </summary>
        protected bool _isAvailable = false;

        public virtual bool IsNetworkAvailable()
        {
            return _isAvailable;
        }

        public abstract List<INetworkAdapter> GetAdapters();

        /// <summary>
        /// Returns a new list of the adapters whose type matches, in the order GetAdapters gives
        /// them, or an empty list when none match.
        /// </summary>
        public virtual List<INetworkAdapter> GetAdaptersByType(NetworkType type)
        {
            List<INetworkAdapter> adapters = new List<INetworkAdapter>();
            List<INetworkAdapter> all = GetAdapters();

            foreach (INetworkAdapter adapter in all)
            {
                if (adapter.Type == type)
                {
                    adapters.Add(adapter);
                }
            }

            return adapters;
        }

        public virtual INetworkAdapter GetAdapterFromAddress(string address)
        {
            Validator.ThrowIfNullOrEmpty(address, nameof(address));

            INetworkAdapter adapter = null;
            IPAddress ipAddress;

            // A string that parses as an IP literal goes to the IP lookup. Anything else, such as
            // a plain machine name, is treated as a host name.
            if (!IPAddress.TryParse(address, out ipAddress))
            {
                adapter = GetAdapterFromHostName(address);
            }
            else
            {
                adapter = GetAdapterFromIpAddress(ipAddress);
            }

            return adapter;
        }

        public abstract INetworkAdapter GetAdapterFromIpAddress(IPAddress address);
        public abstract INetworkAdapter GetAdapterFromHostName(string hostName);
        public abstract Task<bool> WaitForNetworkAddressChangeAsync(INetworkAdapter adapter, Cancellation.Interfaces.ICancelToken cancelToken);
    }
}
