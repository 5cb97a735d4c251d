namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    using System.Collections.ObjectModel;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;

    using Interfaces;
    using IXVEVO.Models.Core;

    /// <summary>
    /// Provides a base data context and view model for a collection of managed content delivery jobs.
    /// </summary>
    public class DeliveryQueueDataContext : BindableBase
    {
        private bool _hasDeliveries;

        private bool _attentionNeeded;

        private readonly IUserSettings _appSettings;

        private bool _hasErrors;

        private bool _hasCancelableDeliveries;

        private bool _hasActiveDeliveries;

        private bool _isJobManagerInitializing;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryQueueDataContext"/> class.
        /// </summary>
        /// <param name="appSettings">The persistent application user settings.</param>
        protected DeliveryQueueDataContext(IUserSettings appSettings) 
        {
            Validator.ThrowIfNull(appSettings, "appSettings");

            this._appSettings = appSettings;

            // JobQueue wraps this same collection, so changes made through WriteableJobQueue by
            // derived classes show up in bound views. External callers see a read-only view.
            this.WriteableJobQueue = new ObservableCollection<ContentJobDataContext>();
            this.JobQueue = new ReadOnlyObservableCollection<ContentJobDataContext>(this.WriteableJobQueue);
        }
        
        /// <summary>
        /// Gets the queue of managed content delivery jobs available to be viewed in the queue.
        /// </summary>
        public ReadOnlyObservableCollection<ContentJobDataContext> JobQueue { get; private set; }

        /// <summary>
        /// Gets or sets the last user-setting for the queue's viewing experience.
        /// </summary>
        /// <value>
        /// The queue viewing mode that defines the viewing experience for the content delivery queue, such a list or detailed list items.
        /// </value>
        public Interfaces.QueueViewingMode ViewingMode
        {
            // The viewing mode is stored only in user settings, with no field here, so it persists
            // across sessions.
            get { return this._appSettings.DeliveryQueueViewingMode; }
            set
            {
                // Only update properties that are different, this call invokes a user setting property
                if (this._appSettings.DeliveryQueueViewingMode != value)
                {
                    this._appSettings.DeliveryQueueViewingMode = value;
                    this.OnPropertyChanged(() => this.ViewingMode);
                }
            }
        }

        public virtual bool AreAllJobsPaused
        {
            // Pause-all state lives in the persisted user settings. This setter only records the
            // flag and notifies; overriding classes act on jobs.
            get { return this._appSettings.IsPauseAllDeliveries; }
            set
            {
                // Only update properties that are different, this call invokes a user setting property
                if (this._appSettings.IsPauseAllDeliveries != value)
                {
                    this._appSettings.IsPauseAllDeliveries = value;
                    this.OnPropertyChanged(() => this.AreAllJobsPaused);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has any deliveries.
        /// </summary>
        public bool HasDeliveries
        {
            get { return this._hasDeliveries; }
            protected set { this.SetProperty(ref this._hasDeliveries, value, "HasDeliveries"); }
        }

        /// <summary>
        /// Gets a value indicating whether any deliveries need attention.
        /// </summary>
        /// <value>
        /// <c>true</c> if attention is needed for any deliveries; otherwise, <c>false</c>.
        /// </value>
        public bool IsAttentionNeeded
        {
            get { return this._attentionNeeded; }
            protected set { this.SetProperty(ref this._attentionNeeded, value, "IsAttentionNeeded"); }
        }

        /// <summary>
        /// Gets a value indicating whether any deliveries have errors.
        /// </summary>
        /// <value>
        /// <c>true</c> if any deliveries have errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrors
        {
            get { return this._hasErrors; }
            protected set { this.SetProperty(ref this._hasErrors, value, "HasErrors"); }
        }

        public bool HasActiveDeliveries
        {
            get { return this._hasActiveDeliveries; }
            protected set { this.SetProperty(ref this._hasActiveDeliveries, value, "HasActiveDeliveries"); }
        }

        public bool HasCancelableDeliveries
        {
            get { return this._hasCancelableDeliveries; }
            protected set
            {
                // SetProperty returns true only when the value changed, so the cancel-all command
                // is re-evaluated just on transitions. The null check covers the case where a
                // derived class has not yet created the command.
                if (this.SetProperty(ref this._hasCancelableDeliveries, value, "HasCancelableDeliveries") && CancelAllCommand != null)
                {
                    this.CancelAllCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public DelegateCommand CancelAllCommand { get; protected set; }

        public DelegateCommand<bool?> PauseResumeAllCommand { get; protected set; }

        public bool IsJobManagerInitializing
        {
            get { return this._isJobManagerInitializing; }
            protected set { this.SetProperty(ref this._isJobManagerInitializing, value, "IsJobManagerInitializing"); }
        }

        #region Implementation

        /// <summary>
        /// Gets the content jobs writeable collection.
        /// </summary>
        protected ObservableCollection<ContentJobDataContext> WriteableJobQueue { get; private set; }

        #endregion
    }
}
