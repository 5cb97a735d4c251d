namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Threading;

    using Microsoft.Practices.Prism.Commands;

    using Interfaces;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Events;
    using IXVEVO.Models.DeliveryAndStatus.Interfaces;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Observe.Interfaces;

    /// <summary>
    /// Encapsulates the data and commands related to the <see cref="IContentJob{TEvent}"/> managed content delivery.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ContentJobViewModel))]
    public class ContentJobViewModel : ContentJobDataContext, IHPObserver<IEvent>, IStateOperation
    {
        #region Data

        private readonly IDispatcherFacade _dispatcher;

        private readonly IViewModelResources _resources;

        private bool _jobStopped;

        private Events.WeakEvent<Events.DeliveryEventArgs> _jobStatusEvent;

        private readonly IUserPromptPresenter _userPromptPresenter;

        // Throttle for the progress bar updates
        private readonly ConcurrentStack<JobProgressEvent> _progressEventStatck;

        // WPF UI dispatcher timer used to throttle/limit the UI progress events processing.
        private readonly DispatcherTimer _progressStackCheckTimer;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentJobViewModel"/> class.
        /// </summary>
        /// <param name="resources">The deferred colections of resources this view model uses.</param>
        /// <param name="uiDispatcher">The <see cref="Dispatcher"/> for invoking into the view's UI thread.</param>
        /// <param name="userPromptPresenter">Presents the user with prompts for managing the content delivery.</param>
        [ImportingConstructor]
        public ContentJobViewModel(
            IViewModelResources resources,
            IDispatcherFacade uiDispatcher,
            IUserPromptPresenter userPromptPresenter)
        {
            // Check for null parameters
            Validator.ThrowIfNull(resources, "resources");
            Validator.ThrowIfNull(uiDispatcher, "uiDispatcher");
            Validator.ThrowIfNull(userPromptPresenter, "userPromptPresenter");

            // Save arguments in their data members
            _resources = resources;
            _dispatcher = uiDispatcher;
            _userPromptPresenter = userPromptPresenter;

            // Create commands and delegate calls
            this.PauseJobCommand = new DelegateCommand(
                                                () => System.Threading.Tasks.Task.Run(() => this.Execute(StateOperation.Pause)),
                                                () => this.CanExecutePauseJob());
            this.ResumeJobCommand = new DelegateCommand(
                                                () => System.Threading.Tasks.Task.Run(() => this.Execute(StateOperation.Resume)),
                                                () => this.CanExecuteResumeJob());
            this.CancelJobCommand = new DelegateCommand(
                                                () => System.Threading.Tasks.Task.Run(() => this.Execute(StateOperation.Cancel)),
                                                () => this.CanExecuteCancelJob());
            this.ChangeJobDestination = new DelegateCommand(() => ExecuteChangeDestination(), () => CanExecuteChangeDestination());
            this.UserPromptCommand = new DelegateCommand(ExecuteUserPrompt);

            // Setup utility objects used for view managment
            this.RetainJobStopwatch = new Stopwatch();
            
            // The stack only ever needs its newest entry; the tick handler pops one event and
            // discards the rest, so pushes from worker threads never queue up work on the UI
            // thread.
            _progressEventStatck = new ConcurrentStack<JobProgressEvent>();
            // A DispatcherTimer ticks on the thread that created it, so the tick handler can touch
            // bound properties directly. The 50 ms interval caps progress-bar updates at about
            // twenty per second, however fast events arrive.
            _progressStackCheckTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50), IsEnabled = false };
            _progressStackCheckTimer.Tick += this.ProgressStackCheckTimerOnTick;
        }


        /// <summary>
        ///  Gets the model object for the managed content delivery instance.
        /// </summary>
        public IContentJob<IEvent> JobModel { get; private set; }

        /// <summary>
        /// Gets a stop watch used to calculate the retention countdown.
        /// </summary>
        public Stopwatch RetainJobStopwatch { get; private set; }

        /// <summary>
        /// Occurs when the job state changes.
        /// </summary>
        public Events.WeakEvent<Events.DeliveryEventArgs> JobStatusEvent
        {
            [DebuggerStepThrough]
            get { return this._jobStatusEvent ?? (this._jobStatusEvent = new Events.WeakEvent<Events.DeliveryEventArgs>()); }
        }

        /// <summary>
        /// Subscribes this view model to the job and takes a keep-alive reference on it; ReleaseJob
        /// undoes both. Calling this twice without a release would subscribe twice and leave one
        /// keep-alive reference unbalanced.
        /// </summary>
        public void StartObservingJob(IContentJob<IEvent> contentJob)
        {
            Validator.ThrowIfNull(contentJob, "contentJob");

            this.JobModel = contentJob;
            this.JobModel.Subscribe(this);
            // This increment is paired with the single DecrementKeepAlive in ReleaseJob, which the
            // _jobStopped flag limits to one call.
            this.JobModel.IncrementKeepAlive();

            // The initial data context starts at 0 percent; real progress arrives later through
            // OnProgressEvent.
            this.InitializeDataContext(JobData.CreateJobData(contentJob, contentJob.State, 0), this._resources);
        }

        /// <summary>
        /// Callback to receive the job completion event.
        /// </summary>
        /// <param name="observable">The observable which has completed.</param>
        public void OnCompleted(IHPObservable<IEvent> observable)
        {
            // Notifications from anything other than a content job are ignored.
            var contentJob = observable as IContentJob<IEvent>;
            if (contentJob != null)
            {
                // Allow the view data context to update job state and progress (needed regardless of the job state)
                // This allows this view model to keep it's job status up to date even when the pane is hidden
                IJobData statusData = JobData.CreateJobData(contentJob, contentJob.State, 100);
                if (statusData != null)
                {
                    // OnCompleted can arrive on a non-UI thread, so all bound-state changes and
                    // the event raise are marshalled to the view's dispatcher.
                    this._dispatcher.InvokeViewAction(
                        () =>
                            {
                                this.UpdateDataContext(statusData, this._resources);

                                // Start the timer for a possible retention countdown
                                this.RetainJobStopwatch.Start();

                                // Only in the successful COMPLETED judob state are these prompts ever used
                                if (this.Status == ViewModels.Utilities.ViewJobStatus.Successful)
                                {
                                    // The status checked here is the one just set by
                                    // UpdateDataContext inside this same action, so completion is
                                    // reported as successful only when the final state maps to
                                    // Successful.
                                    this.JobStatusEvent.RaiseEvent(
                                        this,
                                        new Events.DeliveryEventArgs(
                                            statusData,
                                            Events.DeliveryEventKind.JobSuccessful));
                                }
                            });
                }
            }
        }

        /// <summary>
        /// Callback to receive the error event if the observable encouners an error.
        /// </summary>
        /// <param name="error">The exception instance which contains the error information.</param>
        /// <param name="observable">The observable which has completed.</param>
        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            var contentJob = observable as IContentJob<IEvent>;
            if (contentJob != null)
            {
                // An errored job is shown at 0 percent progress, not at whatever value it last
                // reached.
                IJobData statusData = JobData.CreateJobData(contentJob, contentJob.State, 0);
                if (statusData != null)
                {
                    this._dispatcher.InvokeViewAction(
                        () =>
                        {
                            this.UpdateDataContext(statusData, this._resources);
                            this.JobStatusEvent.RaiseEvent(this, new Events.DeliveryEventArgs(statusData, Events.DeliveryEventKind.JobError));
                        });
                }
            }
        }
        
        /// <summary>
        /// Callback to receive the next value from the observable.
        /// </summary>
        /// <param name="value">An item sent by the observable.</param>
        /// <param name="observable">The observable sending the next event.</param>
        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(value, "value");
            Validator.ThrowIfNull(observable, "observable");

            // Each event is either a state event or a progress event; any other event type is
            // silently ignored.
            if (value is JobStateEvent)
            {
                // If the observable is not a content job, the cast yields null, and
                // JobData.CreateJobData receives a null job.
                this.OnJobStateEvent((JobStateEvent)value, observable as IContentJob<IEvent>);
                return;
            }

            if (value is JobProgressEvent)
            {
                this.OnProgressEvent((JobProgressEvent)value);
            }
        }

        /// <summary>
        /// This is called by the associated serivce when the job has been cleaned up to let this view model 
        /// clean up/disassociate itself from the job.
        /// </summary>
        public void ReleaseJob()
        {
            // Guards against a second release, which would unsubscribe again, decrement the
            // keep-alive count twice and send Release to the model twice.
            if (this.JobModel == null || this._jobStopped) 
            {
                return;
            }

            // Setting this flag first also makes CanExecuteCancelJob return false from now on, so
            // no cancel can reach a released job.
            this._jobStopped = true;

            this.JobModel.Unsubscribe(this);
            this.JobModel.DecrementKeepAlive();
            this.JobModel.Execute(StateOperation.Release);
        }
        #region IStateOperation

        /// <summary>
        /// Called from the command lambdas on thread-pool threads, so the CanExecute checks read
        /// Status without the dispatcher. Returns false without acting when no job is attached or
        /// when the current status does not allow the operation.
        /// </summary>
        public bool Execute(StateOperation operation)
        {
            bool result = false;
            if (this.JobModel != null)
            {
                switch (operation)
                {
                    case StateOperation.Cancel:
                    {
                        if (this.CanExecuteCancelJob())
                        {
                            result = JobModel.Execute(operation);
                        }
                        break;
                    }
                    case StateOperation.Pause:
                    {
                        if (this.CanExecutePauseJob())
                        {
                            // IsJobPaused is set before the model call, so the view reflects the
                            // request even if the model rejects it. The model's reply comes back
                            // only through the result.
                            this.IsJobPaused = true;
                            result = JobModel.Execute(operation);
                        }
                        break;
                    }
                    case StateOperation.Resume:
                    {
                        if (this.CanExecuteResumeJob())
                        {
                            this.IsJobPaused = false;
                            result = JobModel.Execute(operation);
                        }
                        break;
                    }
                    case StateOperation.Release:
                    {
                        // Release skips the status checks so that ReleaseJob can always pass it
                        // through, whatever state the job is in.
                        result = JobModel.Execute(operation);
                        break;
                    }
                    default:
                    {
                        // Any StateOperation value added later must get a case here, or executing
                        // it throws.
                        throw new ArgumentOutOfRangeException("operation", operation, null);
                    }
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Gets the elapse time since the specified time and now.
        /// </summary>
        /// <param name="submitted">The start time.</param>
        /// <returns>The string form of the elapse time.</returns>
        public static string JobElapseTime(DateTime submitted)
        {
            // DateTime.Now is local time, so submitted must also be local; a UTC value would be
            // off by the UTC offset. A future submitted time gives a negative number of seconds.
            TimeSpan deltaTime = DateTime.Now - submitted;
            var deltaTicks = deltaTime.Ticks;
            // TotalSeconds is a double with a fraction, giving strings such as "12.3456789 secs".
            return System.TimeSpan.FromTicks(deltaTicks).TotalSeconds + " secs";
        }

        protected override void UpdateDataContext(IJobData statusData, IViewModelResources resources)
        {
            // The status is captured before the base update so the code below can detect a
            // transition away from UserInteractionRequired.
            var savedJobStatus = this.Status;

            base.UpdateDataContext(statusData, resources);

            // Close the related user prompt if it's open
            if (savedJobStatus == Utilities.ViewJobStatus.UserInteractionRequired
                && savedJobStatus != this.Status
                && this._userPromptPresenter.IsUserPromptActive)
            {
                // The open prompt belongs to the state that needed user input; once the job has
                // left that state, the prompt no longer applies and is closed.
                this._userPromptPresenter.CloseActivePrompt();
            }

            // IsActive is refreshed for every command after each status change, and Pause, Resume
            // and Cancel raise CanExecuteChanged.
            this.PauseJobCommand.IsActive = this.PauseJobCommand.CanExecute();
            this.PauseJobCommand.RaiseCanExecuteChanged();
            this.ResumeJobCommand.IsActive = this.ResumeJobCommand.CanExecute();
            this.ResumeJobCommand.RaiseCanExecuteChanged();
            this.ChangeJobDestination.IsActive = this.ChangeJobDestination.CanExecute();
            this.CancelJobCommand.IsActive = this.CancelJobCommand.CanExecute();
            this.CancelJobCommand.RaiseCanExecuteChanged();
        }

        #region Implementation

        /// <summary>
        /// Handle the job state event.
        /// </summary>
        /// <param name="jobEvent">The job event.</param>
        /// <param name="contentJob">The specific job instance.</param>
        private void OnJobStateEvent(JobStateEvent jobEvent, IContentJob<IEvent> contentJob)
        {
            Validator.ThrowIfNull(jobEvent, "jobEvent");

            // Allow the view data context to update job state and progress (needed regardless of the job state)
            // This allows this view model to keep it's job status up to date even when the pane is hidden
            IJobData staticJobData = JobData.CreateJobData(contentJob, jobEvent.State, progress: 0);
            if (staticJobData == null)
            {
                return;
            }

            // The status is read before and after the update, on the UI thread, so a change is
            // seen and the error event is raised where the view handles it.
            this._dispatcher.InvokeViewAction(() =>
            {
                ViewModels.Utilities.ViewJobStatus previousJobStatus = this.Status;

                this.UpdateDataContext(staticJobData, this._resources);

                switch (this.Status)
                {
                    // The job has been canceled
                    case ViewModels.Utilities.ViewJobStatus.Canceled:
                        {
                            // Successful send state
                            if (jobEvent.State == ContentJobState.Complete || jobEvent.State == ContentJobState.MaximumRetryDuration)
                            {
                                // Start the timer for a possible retention countdown
                                this.RetainJobStopwatch.Start();
                            }

                            break;
                        }
                    // The job is in an job error status
                    case ViewModels.Utilities.ViewJobStatus.Error:
                    case ViewModels.Utilities.ViewJobStatus.NoConnection:
                    case ViewModels.Utilities.ViewJobStatus.UserInteractionRequired:
                    case ViewModels.Utilities.ViewJobStatus.FatalError:
                        {
                            // The error event is raised only when the status changes, so repeated
                            // state events with the same error status produce one notification, not
                            // one per event.
                            if (previousJobStatus != this.Status)
                            {
                                this.JobStatusEvent.RaiseEvent(
                                    this,
                                    new Events.DeliveryEventArgs(staticJobData, Events.DeliveryEventKind.JobError));
                            }

                            break;
                        }
                }
            });
        }

        #region Management of ICommand interface based methods

        /// <summary>
        /// Determines whether this instance can pause job.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can pause job; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecutePauseJob()
        {
            bool canPauseJob = false;

            // Every ViewJobStatus value is listed, so a newly added status throws here until it is
            // placed on one side. The same applies to the resume and cancel checks.
            switch (this.Status)
            {
                case ViewModels.Utilities.ViewJobStatus.Unknown:
                case ViewModels.Utilities.ViewJobStatus.Pending:
                case ViewModels.Utilities.ViewJobStatus.Processing:
                    {
                        canPauseJob = true;
                        break;
                    }

                case ViewModels.Utilities.ViewJobStatus.Delivering:
                case ViewModels.Utilities.ViewJobStatus.Successful:
                case ViewModels.Utilities.ViewJobStatus.Deleted:
                case ViewModels.Utilities.ViewJobStatus.Canceled:
                case ViewModels.Utilities.ViewJobStatus.Error:
                case ViewModels.Utilities.ViewJobStatus.NoConnection:
                case ViewModels.Utilities.ViewJobStatus.Paused:
                case ViewModels.Utilities.ViewJobStatus.UserInteractionRequired:
                case ViewModels.Utilities.ViewJobStatus.Offline:
                case ViewModels.Utilities.ViewJobStatus.FatalError:
                    {
                        break;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            return canPauseJob;
        }

        /// <summary>
        /// Determines whether this instance can resume job.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can resume job; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteResumeJob()
        {
            bool canResumeJob = false;

            switch (this.Status)
            {
                case ViewModels.Utilities.ViewJobStatus.Error:
                case ViewModels.Utilities.ViewJobStatus.NoConnection:
                case ViewModels.Utilities.ViewJobStatus.Paused:
                case ViewModels.Utilities.ViewJobStatus.Offline:
                    {
                        canResumeJob = true;
                        break;
                    }

                case ViewModels.Utilities.ViewJobStatus.Unknown:
                case ViewModels.Utilities.ViewJobStatus.Pending:
                case ViewModels.Utilities.ViewJobStatus.Processing:
                case ViewModels.Utilities.ViewJobStatus.Delivering:
                case ViewModels.Utilities.ViewJobStatus.Successful:
                case ViewModels.Utilities.ViewJobStatus.Deleted:
                case ViewModels.Utilities.ViewJobStatus.Canceled:
                case ViewModels.Utilities.ViewJobStatus.UserInteractionRequired:
                case ViewModels.Utilities.ViewJobStatus.FatalError:
                    {
                        break;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            return canResumeJob;
        }

        /// <summary>
        /// Determines whether this instance can cancel job.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can cancel job; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCancelJob()
        {
            bool canCancelJob = false;

            switch (this.Status)
            {
                case ViewModels.Utilities.ViewJobStatus.Unknown:
                case ViewModels.Utilities.ViewJobStatus.Pending:
                case ViewModels.Utilities.ViewJobStatus.Processing:
                case ViewModels.Utilities.ViewJobStatus.Delivering:
                case ViewModels.Utilities.ViewJobStatus.Error:
                case ViewModels.Utilities.ViewJobStatus.NoConnection:
                case ViewModels.Utilities.ViewJobStatus.Paused:
                case ViewModels.Utilities.ViewJobStatus.UserInteractionRequired:
                case ViewModels.Utilities.ViewJobStatus.Offline:
                case ViewModels.Utilities.ViewJobStatus.FatalError:
                    {
                        // Once ReleaseJob has run, cancel stays disabled even in states that would
                        // otherwise allow it.
                        canCancelJob = !this._jobStopped;
                        break;
                    }

                case ViewModels.Utilities.ViewJobStatus.Successful:
                case ViewModels.Utilities.ViewJobStatus.Deleted:
                case ViewModels.Utilities.ViewJobStatus.Canceled:
                    {
                        break;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            return canCancelJob;
        }

        #endregion

        /// <summary>
        /// Determines whether this instance [can execute change destination].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can execute change destination]; otherwise, <c>false</c>.
        /// </returns>
        private static bool CanExecuteChangeDestination()
        {
            return false;
        }

        /// <summary>
        /// Executes the change destination.
        /// </summary>
        private static void ExecuteChangeDestination()
        {
            MessageBox.Show("TODO STUB Opening ePrint print app", "Change Delivery Destination", MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// Executes the user prompt.
        /// </summary>
        private void ExecuteUserPrompt()
        {
            this._userPromptPresenter.Show(this);
        }

        /// <summary>
        /// Handles the job / action progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        /// <remarks>
        /// To minimize the progress event throughput to only reflect the latest event, a
        /// stack is used to only service the last job event received. Only the last event is taken to update
        /// the progress bar and thus show the latest progress.
        /// </remarks>
        private void ProgressStackCheckTimerOnTick(object sender, EventArgs eventArgs)
        {
            Validator.UnreferencedParameter(sender);
            Validator.UnreferencedParameter(eventArgs);

            // The timer is stopped first so it runs once per burst of events; OnProgressEvent or
            // the restart below re-arms it.
            this._progressStackCheckTimer.Stop();
            JobProgressEvent progressEvent;
            // Pop takes the newest progress value; older values are discarded as stale.
            if (_progressEventStatck.TryPop(out progressEvent))
            {
                // There may be multiple event posted while servicing so first dump the pipleline
                _progressEventStatck.Clear();

                IJobData statusData = JobData.CreateJobData(progressEvent.Job, progressEvent.Job.State, progressEvent.PercentComplete);
                if (statusData != null)
                {
                    this.UpdateDataContext(statusData, this._resources);
                }

                // must service potential new progress events released while servicing this event
                if (!_progressEventStatck.IsEmpty)
                {
                    _progressStackCheckTimer.Start();
                }
            }
        }

        /// <summary>
        /// Handles the job / action progress event on a seprate thread.
        /// </summary>
        /// <param name="jobEvent">The job event.</param>
        private void OnProgressEvent(JobProgressEvent jobEvent)
        {
            // Runs on the notifying thread. ConcurrentStack makes the push safe from any thread,
            // and Start on an already running timer just restarts its interval.
            this._progressEventStatck.Push(jobEvent);
            this._progressStackCheckTimer.Start();
        }

        /// <summary>
        /// Helper method used to dump the progress event to the debug console window when building in debug mode.
        /// </summary>
        /// <param name="jobEvent">The job event.</param>
        [Conditional("DEBUG")]
        private static void DebugDumpProgressEvent(JobProgressEvent jobEvent)
        {
        }

        #endregion
    }
}
