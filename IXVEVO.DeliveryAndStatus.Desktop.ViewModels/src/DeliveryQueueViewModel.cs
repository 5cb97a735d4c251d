using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Utilities;
using Microsoft.Practices.Prism.Commands;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// Queue view model
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (DeliveryQueueViewModel))]
    public sealed class DeliveryQueueViewModel : DeliveryQueueDataContext, IDisposable, IHPObserver<IEvent>
    {
        #region Constructors

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="jobManager">the content job manager.</param>
        /// <param name="jobMonitor"></param>
        /// <param name="uiDispatcher">the ui dispatcher facade</param>
        /// <param name="appSettings">the user settings.</param>
        [ImportingConstructor]
        public DeliveryQueueViewModel(IContentJobManager<IEvent> jobManager, IJobMonitor jobMonitor, IDispatcherFacade uiDispatcher, IUserSettings appSettings)
            : base(appSettings)
        {
            Validator.ThrowIfNull(jobManager, nameof(jobManager));
            Validator.ThrowIfNull(jobMonitor, nameof(jobMonitor));
            Validator.ThrowIfNull(uiDispatcher, nameof(uiDispatcher));

            _jobManager = jobManager;
            _jobMonitor = jobMonitor;
            _uiDispatcher = uiDispatcher;

            CancelAllCommand = new DelegateCommand(OnCancelAllCommand, CanExecuteCancelAllCommand);
            PauseResumeAllCommand = new DelegateCommand<bool?>(OnPauseResumeAllCommand);
            JobCollectionChangedEvent = new WeakEvent<NotifyCollectionChangedEventArgs>();
            DeliveriesStatusChangedEvent = new WeakEvent<DeliveryEventArgs>();
            _jobStatusEventHandler = new DirectedEventHandler<DeliveryEventArgs>(OnContentJobDeliveryEvent, this);
            _shellCommandEventHandler = new DirectedEventHandler<ShellActionEventArgs>(OnShellCommandEvent, this);

            // DispatcherTimer ticks on the dispatcher of the thread that built this object, so the
            // tick handlers change the queue on that thread.
            _succesfulJobsCheckTimer = new DispatcherTimer{Interval = TimeSpan.FromSeconds(0.5), IsEnabled = false};
            _succesfulJobsCheckTimer.Tick += OnCompletedJobsCheckTimer;

            _checkOverallJobStatusTimer = new DispatcherTimer{Interval = TimeSpan.FromMilliseconds(100.0), IsEnabled = false};
            _checkOverallJobStatusTimer.Tick += CheckOverallJobStatusOnTick;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DeliveryQueueViewModel"/> class.
        /// </summary>
        ~DeliveryQueueViewModel()
        {
            Dispose(false);
        }

        #endregion Constructors

        #region Properties

        
        /// <summary>
        /// Re-raises each change of the job queue after the overall status flags are refreshed.
        /// </summary>
        public WeakEvent<NotifyCollectionChangedEventArgs> JobCollectionChangedEvent { get; private set;}
        
        /// <summary>
        /// event to indicate that something has changed that affects all delveries.
        /// </summary>
        public WeakEvent<DeliveryEventArgs> DeliveriesStatusChangedEvent { get; private set;}

        /// <summary>
        /// Whether all jobs paused
        /// </summary>
        public override bool AreAllJobsPaused
        {
            get { return base.AreAllJobsPaused; }
            set
            { 
                base.AreAllJobsPaused = value;
                // The manager's state follows every assignment at once, including the one made
                // before the manager starts.
                _jobManager.DeliveryPausedState = AreAllJobsPaused ? DeliveryPausedState.Paused : DeliveryPausedState.Running;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Disposes the data context
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// starts the logic to observe job events.
        /// </summary>
        /// <param name="delayJobManagerStartup"></param>
        public void StartObservingJobs(bool delayJobManagerStartup)
        {
            // A non-null task marks the queue as started, so subscriptions and handlers are
            // attached only once until Shutdown clears it.
            if (_jobManagerTask == null)
            {
                // run the job manager task.
                IsJobManagerInitializing = true;
                
                WriteableJobQueue.CollectionChanged += OnJobCollectionChanged;
                PropertyChanged += OnQueuePropertyChanged;

                ViewModelContainer.GetInstance().GetExportedValue<NotificationViewModel>().ShellCommandEvent.AddHandler(_shellCommandEventHandler);

                // set the initial job data status; jobs manager remembers the state of jobs from the previous session, so we just set it to the same value
                _jobManager.DeliveryPausedState = AreAllJobsPaused ? DeliveryPausedState.Paused : DeliveryPausedState.Running;

                _jobManager.JobQueue.Subscribe(this);
                _jobManager.Subscribe(this);

                // The job manager runs on the thread pool so that the startup delay and start do
                // not block the UI thread.
                _jobManagerTask = Task.Run(async () => await RunJobManager(delayJobManagerStartup));
            }
        }

        /// <summary>
        /// shutdown the queue and all associated jobs appropriately.
        /// </summary>
        public void Shutdown(bool userRequested)
        {
            // This is set before the guard and before the job manager is stopped, because the
            // finally block in RunJobManager reads it when the start task ends. Left false, ending
            // the manager also stops deliveries and exits the app.
            _userRequestedShutdown = userRequested;
            // _shuttingDown makes the teardown run only once, however many times Shutdown is
            // called.
            if ((_jobManagerTask != null) && !_shuttingDown)
            {
                _shuttingDown = true;
                
                // detach from our inherited collection changes, and from our self changes
                WriteableJobQueue.CollectionChanged -= OnJobCollectionChanged;
                PropertyChanged -= OnQueuePropertyChanged;

                _succesfulJobsCheckTimer.Stop();
                _succesfulJobsCheckTimer.Tick -= OnCompletedJobsCheckTimer;

                // detach job status changes from all jobs.
                ContentJobViewModel contentJob;
                foreach (ContentJobDataContext contentJobDataContext in WriteableJobQueue)
                {
                    contentJob = contentJobDataContext.SafeCast<ContentJobViewModel>();
                    contentJob.JobStatusEvent.RemoveHandler(_jobStatusEventHandler);
                    contentJob.ReleaseJob();
                }

                // stop observing the content job and queue streams.
                _jobManager.JobQueue.Unsubscribe(this);
                _jobManager.Unsubscribe(this);

                // stop the content job manager, and wait for it to exit.
                _jobManager.Shutdown();
                // The wait is capped at 5 seconds. After that the task reference is cleared
                // whether or not the manager has exited.
                _jobManagerTask.Wait(TimeSpan.FromSeconds(5.0));
                _jobManagerTask = null;
            }
        }

        /// <summary>
        /// Completion and errors from the observed streams are ignored; only OnNext is acted on.
        /// </summary>
        public void OnCompleted(IHPObservable<IEvent> observable)
        {
        }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
        }

        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(value, nameof(value));
            Validator.ThrowIfNull(observable, nameof(observable));
            // Events that are neither job state nor job manager events are ignored.
            JobStateEvent jobEvent = value as JobStateEvent;

            if (jobEvent != null)
            {
                // A JobStateEvent must come from an IContentJobQueue; from any other source the
                // cast gives null and OnJobStateEvent throws.
                OnJobStateEvent(jobEvent, observable as IContentJobQueue<IEvent>);
            }
            else
            {
                ContentJobManagerEvent jobManagerEvent = value as ContentJobManagerEvent;
                if (jobManagerEvent != null)
                {
                    OnJobManagerEvent(jobManagerEvent);
                }
            }
        }

        /// <summary>
        /// Cancels all jobs
        /// </summary>
        private void OnCancelAllCommand()
        {
            foreach (ContentJobViewModel item in JobQueue.Select(Validator.SafeCast<ContentJobViewModel>))
            {
                ContentJobViewModel job = item;
                // Each cancel runs on the thread pool with no ordering between jobs, so a slow job
                // does not hold up the UI thread.
                Task.Run(() => job.Execute(StateOperation.Cancel));
            }
        }

        /// <summary>
        /// check if cancel all can be executed.
        /// </summary>
        /// <returns>true/false</returns>
        private bool CanExecuteCancelAllCommand()
        {
            return HasCancelableDeliveries;
        }

        /// <summary>
        /// pause/resume all jobs
        /// </summary>
        /// <param name="state"></param>
        private void OnPauseResumeAllCommand(bool? state)
        {
            if (state.HasValue)
            {
                // The property setter also pushes the paused state to the job manager before the
                // individual jobs are told.
                AreAllJobsPaused = state.Value;
                ViewModelContainer.GetInstance().GetExportedValue<NotificationViewModel>().IsQueuePaused = AreAllJobsPaused;
                foreach (ContentJobViewModel item in JobQueue.Select(contentJobDataContext => contentJobDataContext as ContentJobViewModel))
                {
                    ContentJobViewModel job = item;
                    // AreAllJobsPaused is read when each task runs, not when it is queued, so a
                    // quick toggle changes which operation the pending tasks send.
                    Task.Run(() => job.Execute(AreAllJobsPaused ? StateOperation.Pause : StateOperation.Resume));
                }
            }
        }

        /// <summary>
        /// Processes the incoming content job event.
        /// </summary>
        /// <param name="jobEvent">job state change event.</param>
        /// <param name="contentJobQueue">content job queue.</param>
        private void OnJobStateEvent(JobStateEvent jobEvent, IContentJobQueue<IEvent> contentJobQueue)
        {
            Validator.ThrowIfNull(jobEvent, nameof(jobEvent));
            Validator.ThrowIfNull(contentJobQueue, nameof(contentJobQueue));

            IContentJob<IEvent> jobModel = jobEvent.Source as IContentJob<IEvent>;
            if ((jobModel != null) && ((jobEvent.State == ContentJobState.Initialized) || jobEvent.State == ContentJobState.Ready))
            {
                IJobData jobData = JobData.CreateJobData(jobModel, jobEvent.State);
                if (jobData != null)
                {
                    // The lookup is by configuration Uuid, so a job already shown, for example
                    // after Initialized and then Ready, is not added a second time.
                    ContentJobViewModel jobFoundInQueue = GetQueueJob(jobModel);
                    if (jobFoundInQueue == null)
                    {
                        // ensure we execute any call that affects the viewmodel on the main ui thread.
                        _uiDispatcher.InvokeViewAction(
                            delegate
                            {
                                // This reads the job's current state when the delegate runs, not
                                // the state carried by the event. A job still Initialized is not
                                // paused here even when the whole queue is paused.
                                if (AreAllJobsPaused && (jobModel.State != ContentJobState.Initialized))
                                {
                                    jobModel.Execute(StateOperation.Pause);
                                }

                                // the job is new to the queue, we need to create a viewmodel for it and prepare it for display on the queue.
                                ContentJobViewModel contentJobViewModel = ViewModelContainer.GetInstance().GetExportedValue<ContentJobViewModel>();
                                contentJobViewModel.JobStatusEvent.AddHandler(_jobStatusEventHandler);
                                contentJobViewModel.StartObservingJob(jobModel);
                                WriteableJobQueue.Add(contentJobViewModel);
                            });
                    }
                }
            }
            else if (jobEvent.State == ContentJobState.Deleted)
            {
                // If Source is not an IContentJob, the lookup returns null and nothing is removed.
                ContentJobViewModel jobToDelete = GetQueueJob(jobModel);
                if (jobToDelete != null)
                {
                    // ensure we execute any call that affects the viewmodel on the main ui thread.
                    _uiDispatcher.InvokeViewAction(
                        delegate
                        {
                            jobToDelete.SafeCast<ContentJobViewModel>().JobStatusEvent.RemoveHandler(_jobStatusEventHandler);
                            WriteableJobQueue.Remove(jobToDelete);
                        });
                }
            }
            else if ((jobEvent.State == ContentJobState.Canceled) || (jobEvent.State == ContentJobState.Failed))
            {
                _succesfulJobsCheckTimer.Start();
            }

            // Every job state event, whatever its state, schedules a status refresh. The tick
            // handler stops the timer, so a burst of events produces one refresh per 100 ms tick.
            _checkOverallJobStatusTimer.Start();
        }

        /// <summary>
        /// Gets the content job from the queue.
        /// </summary>
        /// <param name="contentJob">the content job.</param>
        /// <returns>content job if found within current queue.</returns>
        private ContentJobViewModel GetQueueJob(IContentJob<IEvent> contentJob)
        {
            ContentJobViewModel matchedJob = null;
            if ((contentJob != null) && (contentJob.JobConfiguration != null))
            {
                // A job without a configuration never matches, so it is treated as not in the
                // queue.
                matchedJob = JobQueue.FirstOrDefault(contentJobDataContext => contentJob.JobConfiguration.Uuid.Equals(contentJobDataContext.JobUuid)) as ContentJobViewModel;
            }
                
            return matchedJob;
        }

        /// <summary>
        /// Processes the incoming content job manager event.
        /// </summary>
        /// <param name="jobManagerEvent">job manager state change event.</param>
        private void OnJobManagerEvent(ContentJobManagerEvent jobManagerEvent)
        {
            switch (jobManagerEvent.State)
            {
                case JobManagerState.Discarded:
                    // Only an empty queue that is not already shutting down reacts to the manager
                    // being discarded.
                    if (!HasDeliveries && !_shuttingDown)
                    {
                        // if there are some restricted circumstances go ahead and shutdown, if not just sit there and wait for the queue to be populated
                        EventWaitHandle eventWaitHandle;
                        // The named event is opened only to test whether it exists, and the handle
                        // is closed at once. If it exists, the app keeps running with an empty
                        // queue; if it does not, the queue shuts down without a user request.
                        if (EventWaitHandle.TryOpenExisting("{E3C6404F-95CB-4FEE-A6AF-3D59C12329CB}", EventWaitHandleRights.ReadPermissions, out eventWaitHandle))
                        {
                            eventWaitHandle.Dispose();
                        }
                        else
                        {
                            // Shutdown waits up to 5 seconds for the manager task, so it runs on
                            // the thread pool rather than on the thread that delivered this event.
                            Task.Run(()=> Shutdown(false));
                        }
                    }
                    break;
            }
        }

        private void OnContentJobDeliveryEvent(object sender, DeliveryEventArgs deliveryEventArgs)
        {
            _succesfulJobsCheckTimer.Start();
        }

        // handle the completion because of virtualization leakage where we get strange memory behavior
        // never properly disposing of queue items
        private void OnCompletedJobsCheckTimer(object sender, EventArgs eventArgs)
        {
            // The timer is stopped first and restarted at the end only while the queue is
            // non-empty, so polling every 0.5 s lasts until the queue empties.
            _succesfulJobsCheckTimer.Stop();

            if (JobQueue.Count > 0)
            {
                // work on a copy of the observable collection set of items because we want to edit the list in the loop
                List<ContentJobDataContext> contentJobViewModelList = new List<ContentJobDataContext>(WriteableJobQueue);
                ContentJobViewModel contentJobViewModel;
                foreach (ContentJobDataContext contentJobDataContext in contentJobViewModelList)
                {
                    contentJobViewModel = contentJobDataContext.SafeCast<ContentJobViewModel>();

                    // Failed or errored jobs are never released here; only Successful and Canceled
                    // jobs are.
                    if ((contentJobViewModel.Status == ViewJobStatus.Successful) || (contentJobViewModel.Status == ViewJobStatus.Canceled))
                    {
                        if (contentJobViewModel.RetainJobStopwatch.IsRunning)
                        {
                            // A job is released only after its retain stopwatch passes 3000 ms and
                            // its model reports completion. With 0.5 s ticks, a job whose
                            // stopwatch started at 0 is released at a tick between about 3.0 s and
                            // 3.5 s.
                            if ((contentJobViewModel.RetainJobStopwatch.ElapsedMilliseconds > RetainJobViewingTimeout.TotalMilliseconds) && contentJobViewModel.JobModel.IsJobComplete)
                            {
                                // Stopping the stopwatch keeps later ticks from releasing the same
                                // job again.
                                contentJobViewModel.RetainJobStopwatch.Stop();
                                contentJobViewModel.ReleaseJob();
                            }
                        }
                    }
                }

                _succesfulJobsCheckTimer.Start();
            }
        }

        /// <summary>
        /// Shell actions take the same paths as the queue commands; other action kinds are ignored.
        /// </summary>
        private void OnShellCommandEvent(object sender, ShellActionEventArgs shellActionEventArgs)
        {
            Validator.ThrowIfNull(sender, nameof(sender));
            Validator.ThrowIfNull(shellActionEventArgs, nameof(shellActionEventArgs));

            switch (shellActionEventArgs.ActionKind)
            {
                case ShellActionKind.CancelAllJobs:
                    OnCancelAllCommand();
                    break;
                case ShellActionKind.PauseAllJobs:
                    OnPauseResumeAllCommand(true);
                    break;
                case ShellActionKind.ResumeAllJobs:
                    OnPauseResumeAllCommand(false);
                    break;
            }
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        /// <param name="disposing">indicate where dispose is executed - by dispose or finilize</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The finalizer path skips managed members, since they may already have been
                // finalized.
                if (disposing)
                {
                    _succesfulJobsCheckTimer.Stop();
                    _succesfulJobsCheckTimer.Tick -= OnCompletedJobsCheckTimer;
                    ObjectExtension.DisposeObject(ref _jobManager);
                    ObjectExtension.DisposeObject(ref _jobMonitor);
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Runs the job manager.
        /// </summary>
        /// <param name="delayJobManagerStartup">indicate whether we delay queue manager startup</param>
        /// <returns>true if normal completion; false if exited due to fatal error.</returns>
        private async Task<bool> RunJobManager(bool delayJobManagerStartup)
        {
            try
            {
                if (delayJobManagerStartup)
                {
                    await Task.Delay(DelayJobManagerStartupTimeout);
                }

                Task<bool> startTask = _jobManager.StartAsync(_jobMonitor);
                // This is cleared as soon as StartAsync has returned its task, not when startup
                // finishes.
                IsJobManagerInitializing = false;
                return await startTask;
            }
            finally
            {
                // The finally block runs on normal completion, on failure and on cancellation.
                // Unless the user asked for the shutdown, any end of the job manager stops
                // deliveries and exits the app.
                if (!_userRequestedShutdown)
                {
                    _uiDispatcher.InvokeViewAction(() => { ViewModelContainer.GetInstance().GetExportedValue<NotificationViewModel>().HandleStopDeliveriesAndExitApp(); });
                }
            }
        }

        /// <summary>
        /// handle job collection changed events and trigger refresh of overall status properties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnJobCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Flags are refreshed before the change is re-raised, so listeners see the updated
            // status.
            UpdateOverallStatusProperties();
            JobCollectionChangedEvent.RaiseEvent(this, eventArgs);
        }

        /// <summary>
        /// handle job collection changed events and trigger refresh of overall status properties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnQueuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            Validator.ThrowIfNull(eventArgs, nameof(eventArgs));
            // Any property change on this view model, including the status flags it sets itself,
            // is reported as an overall status change.
            DeliveriesStatusChangedEvent.RaiseEvent(this, new DeliveryEventArgs(this, DeliveryEventKind.DeliveryOverallStatusChanged));
        }

        /// <summary>
        /// indicates we should check for overall status updates.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void CheckOverallJobStatusOnTick(object sender, EventArgs eventArgs)
        {
            _checkOverallJobStatusTimer.Stop();
            UpdateOverallStatusProperties();
        }

        /// <summary>
        /// Update the queue data
        /// </summary>
        private void UpdateOverallStatusProperties()
        {
            // Any finished job starts the cleanup polling that later releases it.
            if (JobQueue.Any(jvm => (jvm.Status == ViewJobStatus.Successful) || (jvm.Status == ViewJobStatus.Canceled)))
            {
                // kick off a successful job check
                _succesfulJobsCheckTimer.Start();
            }

            HasErrors = JobQueue.Any(jvm => (jvm.Status == ViewJobStatus.Error) || (jvm.Status == ViewJobStatus.FatalError));
            IsAttentionNeeded = JobQueue.Any(jvm => jvm.Status == ViewJobStatus.UserInteractionRequired);
            HasDeliveries = JobQueue.Any();
            // Jobs in Error or awaiting user input still count as active; only Canceled, Paused
            // and Successful jobs do not.
            HasActiveDeliveries = JobQueue.Any(jvm => (jvm.Status != ViewJobStatus.Canceled)
                                                     && (jvm.Status != ViewJobStatus.Paused)
                                                     && (jvm.Status != ViewJobStatus.Successful)
                );
            // Paused jobs still count as cancelable.
            HasCancelableDeliveries = JobQueue.Any(jvm => (jvm.Status != ViewJobStatus.Canceled)
                                                      && (jvm.Status != ViewJobStatus.Successful)
                );
        }
        #endregion Methods

        #region fields
        private static readonly TimeSpan RetainJobViewingTimeout = TimeSpan.FromSeconds(3.0);
        private static readonly TimeSpan DelayJobManagerStartupTimeout = TimeSpan.FromSeconds(10.0);

        /// <summary>
        /// the content job manager.
        /// </summary>
        private IContentJobManager<IEvent> _jobManager;

        /// <summary>
        /// job monitor.
        /// </summary>
        private IJobMonitor _jobMonitor;
        private Task<bool> _jobManagerTask;
        private bool _disposed;
        private readonly IDispatcherFacade _uiDispatcher;
        private bool _shuttingDown;
        private bool _userRequestedShutdown;
        private readonly DispatcherTimer _succesfulJobsCheckTimer;
        private readonly DispatcherTimer _checkOverallJobStatusTimer;
        private readonly DirectedEventHandler<DeliveryEventArgs> _jobStatusEventHandler;
        private readonly DirectedEventHandler<ShellActionEventArgs> _shellCommandEventHandler;
        #endregion fields
    }
}
