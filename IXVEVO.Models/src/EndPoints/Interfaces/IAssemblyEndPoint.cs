using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.Network.Interfaces;

namespace IXVEVO.Models.EndPoints.Interfaces
{
    /// <summary>
    /// Sets up an endpoint from the delivery attributes and the connectivity service, and reports
    /// success as a bool.
    /// </summary>
    public interface IAssemblyEndPoint
    {
        bool InitializeEndPoint(IDeliveryAttributes attributes, INetworkConnectivityService connectivityService);

        /// <summary>
        /// Set network adapter root object for networkportmonitors
        /// </summary>
        /// <param name="networkAdapter"></param>
        void SetNetworkAdapter(INetworkAdapter networkAdapter);
    }
}
