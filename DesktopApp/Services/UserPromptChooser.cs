using IXVEVO.Models.DeliveryAndStatus.Delivery;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Services
{
    public enum UserPromptKind
    {
        None,
        CloudSignIn,
        IppsSignIn,
        CloudEmailRegistration,
        CloudPinRegistration,
        WirelessDirectPassphrase,
        CheckDevice
    }

    /// <summary>
    /// Which prompt a job's end point asks for, from its state and delivery type.
    /// </summary>
    public static class UserPromptChooser
    {
        public static UserPromptKind Choose(IEndPoint<IEvent> endPoint, string serviceType)
        {
            if (endPoint == null)
            {
                return UserPromptKind.None;
            }
            switch (endPoint.Status.State)
            {
                case EndPointState.NeedsCredentials:
                case EndPointState.InvalidCredentials:
                    // The interface test comes first, so such an end point gets the IPPS sign-in
                    // whatever its service type. Other end points get the cloud sign-in only for
                    // the one service-type constant, and email registration for any other or null
                    // type.
                    return endPoint is IIPPSAuththenticate ? UserPromptKind.IppsSignIn
                        : serviceType == JobDeliveryConstants.TYPE_JET_ADVANTAGE ? UserPromptKind.CloudSignIn
                        : UserPromptKind.CloudEmailRegistration;
                case EndPointState.NeedsPin:
                    return UserPromptKind.CloudPinRegistration;
                case EndPointState.NeedsPassphrase:
                    return UserPromptKind.WirelessDirectPassphrase;
                case EndPointState.NeedsUserInteraction:
                case EndPointState.Error:
                case EndPointState.Offline:
                    return UserPromptKind.CheckDevice;
                // Any other state asks for nothing, and the presenter then shows no window.
                default:
                    return UserPromptKind.None;
            }
        }
    }
}
