namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    /// <summary>
    /// This enums defines which kind of shell specific action is occurring.
    /// </summary>
    public enum ShellActionKind
    {
        /// <summary>
        /// Actions on the shell window and on the application as a whole.
        /// </summary>
        ShowShellWindow,
        HideShellWindow,
        CloseApp,
        CancelAllJobs,
        PauseAllJobs,
        ResumeAllJobs,
        ActiveDeliveriesPrompt,
        /// <summary>
        /// Releases jobs before the application exits, unlike CloseApp.
        /// </summary>
        ReleaseJobsAndExitApp
    }
}
