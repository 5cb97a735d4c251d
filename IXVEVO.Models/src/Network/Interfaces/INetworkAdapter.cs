/*
 * A network adapter's connection state, network type, name and identifier, all read-only.
 */
using System;

namespace IXVEVO.Models.Network.Interfaces
{
    public interface INetworkAdapter
    {
        NetworkConnectionState State { get; }

        NetworkType Type { get; }

        String Name { get; }

        String Id { get; }
    }
}
