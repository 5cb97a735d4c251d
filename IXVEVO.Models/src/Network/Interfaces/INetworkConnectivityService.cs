/*
 * Looks up network adapters: all of them, by type, by address string, by IPAddress or by host
 * name. It also reports network availability and lets a caller await an address change on one
 * adapter.
 */
using System.Net;
using System;
using System.Collections.Generic;
using IXVEVO.Models.Cancellation.Interfaces;
using System.Threading.Tasks;


namespace IXVEVO.Models.Network.Interfaces
{
    public interface INetworkConnectivityService
    {
        bool IsNetworkAvailable();

        List<INetworkAdapter> GetAdapters();

        List<INetworkAdapter> GetAdaptersByType(NetworkType type);

        INetworkAdapter GetAdapterFromAddress(String address);

        INetworkAdapter GetAdapterFromIpAddress(IPAddress address);

        INetworkAdapter GetAdapterFromHostName(string hostName);


        Task<bool> WaitForNetworkAddressChangeAsync(INetworkAdapter adapter, ICancelToken cancelToken);
    }
}
