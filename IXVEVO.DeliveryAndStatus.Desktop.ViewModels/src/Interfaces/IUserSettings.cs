using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    /// <summary>
    /// This is a per-user setting for the the current view mode of options for which jobs are shown.
    /// All users see all jobs-- this is specific to each user because of personal preference.
    /// </summary>
    public enum QueueViewingMode
    {
        /// <summary>
        /// Jobs are shown in a grid as a large preview tile.
        /// </summary>
        PreviewTileGridView,

        /// <summary>
        /// Jobs are shown in a list of jobs with extra details.
        /// </summary>
        DetailsGridView
    }

    /// <summary>
    /// Per-user settings that the view models read and write.
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// This is a user prefernece setting.
        /// </summary>
        QueueViewingMode DeliveryQueueViewingMode { get; set; }

        /// <summary>
        /// Applies to all deliveries at once rather than to a single job.
        /// </summary>
        bool IsPauseAllDeliveries { get; set; }
    }
}
