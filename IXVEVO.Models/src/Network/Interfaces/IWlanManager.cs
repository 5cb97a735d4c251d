/*
 * Adds, removes and checks activation of WLANs by SSID, returning flags.
 */
namespace IXVEVO.Models.Network.Interfaces
{
    public interface IWlanManager
    {
        bool AddWlan(string wlanSSID);
        bool RemoveWlan(string wlanSSID);
        bool CanActivateWlan(string wlanSSID, bool activate);
    }
}
