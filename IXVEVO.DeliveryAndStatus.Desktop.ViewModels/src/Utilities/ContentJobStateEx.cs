/*
 * Maps each model job state onto the smaller set of statuses the view layer shows, through one
 * extension method on ContentJobState. Many model states collapse into a single view status, and
 * any state not listed falls back to Pending.
 */
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Utilities
{
    /// <summary>
    /// Converts between the model job state and what the view layer should use-- ViewJobStatus.
    /// </summary>
    public static class ContentJobStateEx
    {

        /// <summary>
        /// Convert from model job state to what the UI should use.
        /// </summary>
        /// <param name="jobState">The model job state.</param>
        /// <returns>The job status shown in the UI.</returns>
        public static ViewJobStatus ToViewStatus(this ContentJobState jobState)
        {
            // The cases are grouped so that several model states share one return, and each state
            // appears only once, so the order of the groups does not change the result.
            switch (jobState)
            {
                case ContentJobState.Successful:
                    return ViewJobStatus.Successful;
                // Finished cancellation, cancellation still in progress and expiry all show as
                // Canceled, so a job that is still cancelling already looks canceled.
                case ContentJobState.UserCancelled:
                case ContentJobState.UserCancelling:
                case ContentJobState.Cancelling:
                case ContentJobState.SystemCancelled:
                case ContentJobState.JobExpired:
                    return ViewJobStatus.Canceled;
                // Every pre-delivery work stage, including waiting on an app, shows as one
                // Processing status.
                case ContentJobState.ProcessingInputFile:                   
                case ContentJobState.Rasterizing:
                case ContentJobState.Scaling:
                case ContentJobState.Spooling:
                case ContentJobState.Processing:
                case ContentJobState.WaitingOnApp:
                    return ViewJobStatus.Processing;
                // Retrying counts as Delivering, so a retry does not show as an error.
                case ContentJobState.Delivering:
                case ContentJobState.Retrying:
                    return ViewJobStatus.Delivering;
                case ContentJobState.Pending:
                case ContentJobState.StartPending:
                case ContentJobState.JobQueued:
                    return ViewJobStatus.Pending;
                case ContentJobState.Error:
                    return ViewJobStatus.Error;
                // System pauses and user pauses are not told apart in the view.
                case ContentJobState.Paused:
                case ContentJobState.UserPaused:
                    return ViewJobStatus.Paused;
                // A passphrase request is the only state mapped to UserInteractionRequired.
                case ContentJobState.WirelessDirectPassphrase:
                    return ViewJobStatus.UserInteractionRequired;
                case ContentJobState.ErrorOffline:
                    return ViewJobStatus.Offline;
                case ContentJobState.FatalError:
                    return ViewJobStatus.FatalError;
                // Any unlisted state, including a value outside the enum, shows as Pending rather
                // than Unknown, so Unknown, Deleted and NoConnection are never returned here.
                default:
                    return ViewJobStatus.Pending;
            }
        }


    }
}
