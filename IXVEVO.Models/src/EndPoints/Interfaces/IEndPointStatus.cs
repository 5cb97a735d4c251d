using System;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Network.Interfaces;
using IXVEVO.Models.Streams.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.Models.EndPoints.Interfaces
{
    /// <summary>
    /// Ready is declared first, so it has the value 0 and an unset EndPointState reads as Ready.
    /// </summary>
    public enum EndPointState
    {
        Ready,
        Offline,
        Error,
        Busy,
        Unknown,
        Unavailable,
        Aborted,
        Disconnected,
        Disabled,

        Paused,         // Used when transferring user to web based printer control panel
        Resuming,       // Resume from 'Paused' state

        NeedsCredentials,       // Authentication is required.. 
        NeedsPin,       // Like "NeedsCredentials" except PIN is required not username/passphrase.
        NeedsPassphrase,        // Indicates Username is cached along with a passphrase is required.
        NeedsUserInteraction,   // EndPoint process success requires user interaction. This is typically the case when user is in product panel.
        InvalidCredentials,     // Invalid Username/Password combination.
        Active = Ready,

        // Names the cloud end point (EvraVel) reports, joined to the states above.
        Sending = Busy,
        Success = Ready,
        Faulted = Error,
        Disconnecting = Aborted,
        Idle = Disconnected,
        AuthenticationRequired = NeedsCredentials,
        Invalid = InvalidCredentials,

        // Names the desktop view models use.
        DeviceError = Error,
        PromptingUserForEmail = NeedsCredentials,
        PromptingUserForPin = NeedsPin,
        Initialized = InvalidCredentials + 1,
        Closed
    }

    public interface IEndPointStatus
    {
        /// <summary>
        /// Every member of this interface is settable, so any holder of the status can change it.
        /// </summary>
        EndPointState State { get; set; }

        /// <summary>
        /// From device, if the value is available else 0.
        /// Status code is not an internal status code; rather it's a code coming from an endpoint implementation.
        /// </summary>
        int StatusCode { get; set; }

        // Should be applicable if State is Error or Offline. 0 => Not Available
        EndPointCondition Condition { get; set; }

        String Status { get; set; }

        /// <summary>
        /// Unsigned byte count.
        /// </summary>
        uint Bytes { get; set; }

        String DetailedStatusXML { get; set; }
    }
}
