namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Utilities
{
    /// <summary>
    /// This special enum converts Model job status into what the UI should show.
    /// For instance, there is a UserInteractionRequired state and also a Processing state.  but a Processing
    /// state can also be a combination of the many LPM job states in the UI.  So this provides the mapping.
    /// </summary>
    public enum ViewJobStatus
    {
        /// <remarks>Not supported.</remarks>
        Unknown,

        /// <remarks>Also used for unsupported LPM states "StartPending" and "JobQueued".</remarks>
        Pending,

        /// <remarks>Also used for unsupported LPM states "Scaling", "Rasterizing", "LFR: WaitingOnApp-- same as LPM Processing".</remarks>
        Processing,

        /// <remarks>Also supports LFR Retrying, LPM Delivering and Retrying.</remarks>
        Delivering,    
        /// <summary>
        /// Only the model Successful state maps here.
        /// </summary>
        Successful,        
        
        /// <summary>
        /// ToViewStatus never returns Deleted, NoConnection or Unknown, so these come from
        /// elsewhere.
        /// </summary>
        Deleted,

        Canceled,
        Error,
        /// <summary>
        /// Separate from Offline, which is what the model ErrorOffline state maps to.
        /// </summary>
        NoConnection,

        /// <remarks>Also supports LPM UserPaused.</remarks>
        Paused,

        /// <remarks>Same as LPM and LFR WirelessDirectPassphrase, LFR NoPaperPlain and NoPaperPlain.</remarks>
        UserInteractionRequired,

        /// <remarks>LPM ErrorOffline, LFR NoConnection.</remarks>
        Offline,  

        /// <remarks>We use this instead of LPM FatalError("FatalErrorRetrying and FatalError mean prompt the user).
        /// LFR "FatalError" means OutputRejected so job cannot retry so it is just an Error.</remarks>
        FatalError
    }
}
