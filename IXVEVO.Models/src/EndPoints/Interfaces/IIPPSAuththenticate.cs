namespace IXVEVO.Models.EndPoints.Interfaces
{
    /// <summary>
    /// IPPS sign-in and trust checks for an endpoint.
    /// </summary>
    public interface IIPPSAuththenticate
    {
        /// <summary>
        /// outError is an out parameter: it tells the caller, after the call, whether the failure was
        /// a connection error.
        /// </summary>
        bool IppsAuthenticate(string username, string password, bool rememberMe, out bool outError);
        void IppsAuthenticateCancel();
        bool IsIppsConnectionTrusted(bool refresh);
        bool TrustIppsConnection();
        IppsDeviceInformation GetIppsDeviceInformation();
    }
}
