/*
 * Holds a fixed description of one network adapter: its connection state, network type, name and
 * id, all set once by the constructor and read-only from outside the class.
 */
namespace IXVEVO.Models.Network
{
    using Core;
    using Interfaces;

    public class NetworkAdapter : INetworkAdapter
    {
        public NetworkAdapter(NetworkConnectionState state, NetworkType type, string name, string id)
        {
            Validator.ThrowIfNull(state, nameof(state));
            Validator.ThrowIfNull(type, nameof(type));
            // Name and id must be neither null nor empty, so every constructed adapter has both.
            Validator.ThrowIfNullOrEmpty(name, nameof(name));
            Validator.ThrowIfNullOrEmpty(id, nameof(id));

            State = state;
            Type = type;
            Name = name;
            Id = id;
        }

        public NetworkConnectionState State { get; private set; }
        public NetworkType Type { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }
    }
}
