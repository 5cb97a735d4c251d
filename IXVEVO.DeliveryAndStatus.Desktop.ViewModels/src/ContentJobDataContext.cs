namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    using Microsoft.Practices.Prism.Commands;
    using IXVEVO.Models.Core;
    using Utilities;

    /// <summary>Class which represents DataContext for a single job in delivery queue.</summary>
    /// Depending on content item can be either copy, scan or print job.
    public class ContentJobDataContext : ContentJobDataContextBase
    {
        #region Private data

        /// <summary>
        /// Job is paused field.
        /// </summary>
        private bool _isJobPaused;

        /// <summary>
        /// Flag indicating cancellation is in progress.
        /// </summary>
        private bool _isCancelling;

        /// <summary>
        /// Flag indicating delivery has started for this job.
        /// </summary>
        private bool _startedDelivery;

        #endregion

        #region Properties

        /// <summary>Gets a value indicating whether the job has been paused.</summary>
        public bool IsJobPaused
        {
            get { return _isJobPaused; }
            protected set { SetProperty(ref _isJobPaused, value); }
        }

        /// <summary>Gets the pause job command.</summary>
        public DelegateCommand PauseJobCommand { get; protected set; }

        /// <summary>Gets the resume job command.</summary>
        public DelegateCommand ResumeJobCommand { get; protected set; }

        /// <summary>Gets the cancel job command.</summary>
        public DelegateCommand CancelJobCommand { get; protected set; }

        /// <summary>Gets the Change Job Destination Command.</summary>
        public DelegateCommand ChangeJobDestination { get; protected set; }

        /// <summary>Gets the User Prompt Command.</summary>
        public DelegateCommand UserPromptCommand { get; protected set; }

        #endregion

        /// <summary>Processes view status changes.</summary>
        /// <param name="viewJobStatus">The view job status.</param>
        /// <returns></returns>
        protected override ViewJobStatus ProcessViewStatusChange(ViewJobStatus viewJobStatus)
        {
            // The first branch keeps Successful as final, so no later update can change it,
            // including a pause.
            Validator.ThrowIfNull(viewJobStatus, "viewJobStatus");
            // While paused, the default result is Paused unless a case below replaces it.
            ViewJobStatus newStatus = IsJobPaused ? ViewJobStatus.Paused : viewJobStatus;

            // Don't update status to 'paused' after status is 'successful'
            if (Status == ViewJobStatus.Successful)
            {
                newStatus = Status;
            }
            else
            {
                switch (viewJobStatus)
                {
                    case ViewJobStatus.Canceled:
                        // Show the job as cancelled and remember that cancellation is in progress.
                        newStatus = ViewJobStatus.Canceled;
                        // Once set, this flag is never cleared, so the job stays in cancelling
                        // mode for the rest of its life.
                        _isCancelling = true;
                        break;

                    case ViewJobStatus.Deleted:
                        // Ignore a deleted job - we'll find out about this elsewhere.
                        break;

                    // Processing is accepted only when coming from Pending; otherwise the current
                    // status is usually kept.
                    case ViewJobStatus.Processing:
                        // If the job is 'pending' then don't ignore the processing status.
                        // This is currently a transition, from uploading to delivering, that 
                        // must be ignored. If a definitive delivery start event occurs then
                        // the 'startedDelivery' flag will be updated and we'll recognize the
                        // subsequent 'processing' event as 'downloading'.
                        if (Status == ViewJobStatus.Pending)
                        {
                            newStatus = viewJobStatus;
                        }
                        else
                        {
                            // If this isn't the start of a delivery, but the job has been 
                            // paused, cancelled, or we're already in the process of 
                            // cancelling, then ignore the status update. 
                            if (!_startedDelivery || _isCancelling || IsJobPaused)
                            {
                                newStatus = Status;
                            }
                        }

                        break;

                    // Delivering starts delivery tracking only when no cancellation is in
                    // progress, and this enables progress updates.
                    case ViewJobStatus.Delivering:
                        // Ignore this if we're in the process of cancelling.
                        _startedDelivery = !_isCancelling;
                        break;
                    default:
                        // During cancellation every other status is ignored, so the job keeps
                        // showing Canceled.
                        if (_isCancelling)
                        {
                            newStatus = Status;
                        }

                        break;
                }
            }

            return newStatus;
        }

        /// <summary>Method updates the progress property.</summary>
        /// <param name="statusData">IJobData object.</param>
        protected override void UpdateProgress(Interfaces.IJobData statusData)
        {
            Validator.ThrowIfNull(statusData, "statusData");
            // Progress is shown only after delivery has started and stops changing once
            // cancellation begins.
            if (_startedDelivery && !_isCancelling)
            {
                base.UpdateProgress(statusData);
            }
        }
    }
}
