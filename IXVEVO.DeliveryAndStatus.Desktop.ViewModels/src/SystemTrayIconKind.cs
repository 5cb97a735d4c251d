namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// The system tray icon states/conditions:
    /// Normal = show jobs
    /// Error = if any error has occured
    /// Paused = at least one top-level job is paused
    /// </summary>
    public enum SystemTrayIconKind
    {
        /// <summary>
        /// Shown when the tray is neither in Error nor in Paused.
        /// </summary>
        Normal,
        Error,
        Paused,
        Active = Normal
    }
}
