namespace IXVEVO.Models.Events
{
    /// <summary>
    /// Interrogating is declared first and so has the value 0. Keep it in place so the values of
    /// the other members stay the same.
    /// </summary>
    public enum PhysicalEndPointState
    {
        // Deprecate no longer used
        Interrogating,  

        CommunicationFailure,   // Seen when non-intrusive ipp probe fails
        Unknown,

        // Generally meaning "Ready". Devices in error are "Busy"
        Idle,                   // Indicates physical device is idle and ready

        // Mnemonic is a "Ready" state, but deprecated
        Ready,

        Processing,             // Indicates physical device busy

        // Truly Ready, but with warning that translates to "Ready"
        Warning,                // Indicates physical device ready with warning, translates to "Ready"

        Offline,

        NeedsAttention,
        CriticalError
    }
}
