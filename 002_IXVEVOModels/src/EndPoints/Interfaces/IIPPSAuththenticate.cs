namespace IXVEVO.Models.EndPoints.Interfaces
{
    /// <summary>
    /// IPPS sign-in and trust checks for an endpoint.
    /// </summary>
    public interface IIPPSAuththenticate
    {
        /// <summary>
        /// outError is passed by ref, so the caller must initialise it before the call and can read
        /// it afterwards.
        /// </summary>
        bool IppsAuthenticate(string username, string password, bool rememberMe, ref bool outError);
        void IppsAuthenticateCancel();
        bool IsIppsConnectionTrusted(bool refresh);
        bool TrustIppsConnection();
        IppsDeviceInformation GetIppsDeviceInformation();
    }
}
