/*
 * The kinds of network an adapter can be on; WirelessDataPlan is 0.
 */
namespace IXVEVO.Models.Network.Interfaces
{
    public enum NetworkType
    {
        WirelessDataPlan,   // Mifi
        Wireless,           // Client mode
        WiredEthernet,      // 802.3
        Loopback
    }
}
