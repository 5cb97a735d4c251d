namespace IXVEVO.Models.DeliveryAndStatus
{
    using IXVEVO.Models.Cancellation;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Events;
    using IXVEVO.Models.DeliveryAndStatus.Interfaces;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Factory;
    using IXVEVO.Models.Observe;
    using IXVEVO.Models.Observe.Interfaces;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <remarks>
    /// Represents a collection of jobs as a package used to download content from content sources.
    /// </remarks>
    public class ContentJobPackage : Observable<IEvent>, IContentJobPackage<IEvent>, IHPObserver<IEvent>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentJobPackage" /> class.
        /// </summary>
        /// <param name="pkgConfig">The PKG configuration.</param>
        /// <exception cref="ArgumentNullException"><paramref name="pkgConfig"/> is <c>null</c>.</exception>
        public ContentJobPackage(IJobPackageConfiguration pkgConfig)
        {
            // Fails fast because Name and Uuid read straight through this configuration, so a null
            // here would only surface later as a NullReferenceException.
            Validator.ThrowIfNull(pkgConfig, nameof(pkgConfig));

            this.Created = DateTime.Now;
            _cancelTokenSource = new CancelTokenSource();
            this.ContentJobs = new ConcurrentDictionary<Guid, IContentJob<IEvent>>();
            _finishedJobs = new List<IContentJob<IEvent>>();
            this.State = ContentJobPackageState.Initializing;
            this.JobPackageConfig = pkgConfig;

            _lock = new object();
        }

        /// <summary>
        /// Gets the number of jobs in the package.
        /// </summary>
        /// <value>
        /// The job count.
        /// </value>
        public int JobCount => this.ContentJobs.Count;

        /// <summary>
        /// Gets the name of this package.
        /// </summary>
        /// <value>
        /// The name of this job package.
        /// </value>
        public string Name => this.JobPackageConfig.Name;

        /// <summary>
        /// Gets the unique identifier of this package.
        /// </summary>
        /// <value>
        /// The UUID.
        /// </value>
        public Guid Uuid => this.JobPackageConfig.Uuid;

        /// <summary>
        /// Gets the creation time of this package.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        public DateTime Created { get; protected set; }

        /// <summary>
        /// Gets the start time of this package.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime Started { get; protected set; }

        /// <summary>
        /// Gets the completion time of this package.
        /// </summary>
        /// <value>
        /// The completion time.
        /// </value>
        public DateTime Completed { get; protected set; }

        /// <summary>
        /// Gets the content job objects.
        /// </summary>
        /// <value>
        /// The content jobs.
        /// </value>
        public ConcurrentDictionary<Guid, IContentJob<IEvent>> ContentJobs { get; protected set; }

        /// <summary>
        /// Gets the job package configuration.
        /// </summary>
        /// <value>
        /// The job package configuration.
        /// </value>
        public IJobPackageConfiguration JobPackageConfig { get; protected set; }

        /// <summary>
        /// Gets the state of this package.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public ContentJobPackageState State { get; protected set; }

        /// <summary>
        /// Adds the job to this package.
        /// </summary>
        /// <param name="job"></param>
        /// <exception cref="ArgumentNullException"><paramref name="job"/> is <c>null</c>.</exception>
        public virtual void AddJob(IContentJob<IEvent> job)
        {
            Validator.ThrowIfNull(job, nameof(job));

            // Jobs are keyed by their configuration Uuid; a second job with the same Uuid is
            // ignored and is never subscribed, so the package receives no events from it.
            if (this.ContentJobs.TryAdd(job.JobConfiguration.Uuid, job))
            {
                job.Subscribe(this);
            }
        }

        /// <summary>
        /// Starts the next <see cref="ContentJob" /> in the package.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns></returns>
        public virtual async Task<bool> StartJobAsync(IContentJob<IEvent> job)
        {
            bool processed = false;
            bool notify = false;

            // Started stays at DateTime.MinValue until the first call, so only the first job
            // started marks the package Pending and later moves it to InProcess.
            if (this.Started == DateTime.MinValue)
            {
                this.Started = DateTime.Now;
                notify = true;

                this.NotifyOnNext(new ContentJobPackageStateEvent(this, this.State = ContentJobPackageState.Pending));
            }

            // Create a source for the content
            var contentSourceFactory = FactorySingleton.GetFactory(typeof(IContentSource)) as IContentSourceFactory;
            // With no registered IContentSourceFactory, or once the package is canceled, the job
            // is never processed and false is returned.
            if (contentSourceFactory != null && !_cancelTokenSource.IsCancellationRequested)
            {
                IContentSource contentSource = await contentSourceFactory.CreateContentSourceAsync(this.JobPackageConfig, job.Settings);

                // Checked again after the await, because CancelPackageJobs may have run while the
                // content source was being created.
                if (!_cancelTokenSource.IsCancellationRequested)
                {
                    // Only the call that set Started moves the package to InProcess, so the state
                    // event is raised once per package.
                    if (notify)
                    {
                        this.NotifyOnNext(new ContentJobPackageStateEvent(this, this.State = ContentJobPackageState.InProcess));
                    }

                    processed = await job.ProcessContentAsync(contentSource);
                }
            }

            return processed;
        }

        /// <summary>
        /// Gets a <see cref="IContentJob" /> by its UUID.
        /// </summary>
        /// <param name="uuid">The UUID.</param>
        /// <returns></returns>
        public IContentJob<IEvent> GetJob(Guid uuid)
        {
            IContentJob<IEvent> job = null;
            this.ContentJobs.TryGetValue(uuid, out job);
            return job;
        }

        /// <summary>
        /// Executes the specified operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public bool Execute(StateOperation operation)
        {
            bool result = true;

            // Only Cancel does anything; every other operation is ignored and reports true.
            switch (operation)
            {
                case StateOperation.Cancel:
                    result = CancelPackageJobs();
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Notifies the provider that an observation has completed and no further data will be sent
        /// The observation id should be released.
        /// </summary>
        public void OnCompleted(IHPObservable<IEvent> observer)
        {
            // Events from observables that are not content jobs are ignored here.
            var contentJob = observer as IContentJob<IEvent>;
            if (contentJob != null)
            {
                this.NotifyOnNext(new JobStateEvent(contentJob, contentJob.State));

                // We need to make sure all jobs are done to determine we are finished.
                bool finished;
                lock (_lock)
                {
                    AddFinishedJob(contentJob);
                    // Completion compares counts, so each finished job must be counted once;
                    // AddFinishedJob guards against duplicates. If a job is added after the others
                    // have finished, the counts no longer match and completion waits for that job
                    // as well. It is reported once, and a Canceled or Aborted package keeps its state.
                    finished = _finishedJobs.Count == this.ContentJobs.Count && this.Completed == default(DateTime);
                    if (finished)
                    {
                        this.Completed = DateTime.Now;
                        if (this.State != ContentJobPackageState.Canceled && this.State != ContentJobPackageState.Aborted)
                        {
                            this.State = ContentJobPackageState.Completed;
                        }
                    }
                }

                if (finished)
                {
                    this.NotifyOnComplete();
                }
            }
        }

        /// <summary>
        /// Notifies the provider that an observation error message has occurred
        /// The observation id should be released.
        /// </summary>
        /// <param name="error">The error.</param>
        public void OnError(Exception error, IHPObservable<IEvent> observer)
        {
            this.NotifyOnError(error);
        }

        /// <summary>
        /// Provides the observer with new data.
        /// </summary>
        /// <param name="value">The current observation.</param>
        /// <param name="observer">The observer that we received the observation from.</param>
        public void OnNext(IEvent value, IHPObservable<IEvent> observer)
        {
            // This casts to the concrete ContentJob, while OnCompleted uses the interface, so
            // events from other IContentJob implementations are not forwarded here.
            var contentJob = observer as ContentJob;
            if (contentJob != null)
            {
                // If an activity is shutting this job down due to it being canceled or due to a shutdown,
                // jobs will have an entry in the finished jobs collection. When all jobs are
                // there in the collection, then we need to notify our subscribers that we are either
                // Done or Aborted.
                switch (contentJob.State)
                {
                    case ContentJobState.Canceled:
                        // The package state changes only when the last job reaches Canceled or
                        // Shutdown. A job repeating a state is not counted twice.
                        if (AddFinishedJob(contentJob))
                        {
                            if (_finishedJobs.Count == this.ContentJobs.Count)
                            {
                                this.State = ContentJobPackageState.Canceled;
                            }
                        }
                        break;
                    // Once every job has reached Shutdown, the package is Aborted rather than
                    // Canceled.
                    case ContentJobState.Shutdown:
                        if (AddFinishedJob(contentJob))
                        {
                            if (_finishedJobs.Count == this.ContentJobs.Count)
                            {
                                this.State = ContentJobPackageState.Aborted;
                            }
                        }
                        break;
                    default:
                        break;
                }

                // always pass the observations to the subscribers.
                this.NotifyOnNext(value);
            }
        }

        /// <summary>
        /// Call this method for upon clean-up of this instance..
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds the completed jobs.
        /// The <see cref="IXVEVO.Models.DeliveryAndStatus.Interfaces.IContentJob{IEvent}" /> objects
        /// are collected upon finishing with their processing. Their collection is used to
        /// determine a <see cref="IXVEVO.Models.DeliveryAndStatus.Interfaces.IContentJobPackage{IEvent}"/>
        /// has completed with its constituent processing.
        /// </summary>
        /// <param name="job">The job.</param>
        protected bool AddFinishedJob(IContentJob<IEvent> job)
        {
            // Contains does a linear search of the list, so each call costs time in proportion to
            // the number of finished jobs.
            bool added = false;

            // Jobs finish on their own threads, so the check and the add are one step.
            lock (_lock)
            {
                if (!_finishedJobs.Contains(job))
                {
                    _finishedJobs.Add(job);
                    added = true;
                }
            }

            return added;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The lock makes the _disposed check and the disposal happen as one step, so two
            // concurrent Dispose calls cannot both release the token source and the jobs.
            lock (_lock)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _cancelTokenSource.Dispose();
                        foreach (var job in this.ContentJobs.Values)
                        {
                            job.Dispose();
                        }
                    }

                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Cancels the package jobs.
        /// </summary>
        /// <returns>true if any job accepted the cancellation.</returns>
        bool CancelPackageJobs()
        {
            bool result = false;

            // Subscribers see CancelInProcess before the token is canceled and before any job is
            // asked to cancel.
            this.NotifyOnNext(new ContentJobPackageStateEvent(this, this.State = ContentJobPackageState.CancelInProcess));

            // Canceling the token first makes any StartJobAsync still running stop at its next
            // cancellation check instead of starting new processing.
            _cancelTokenSource.Cancel();

            foreach (var key in this.ContentJobs.Keys)
            {
                if (this.ContentJobs[key].Execute(StateOperation.Cancel))
                {
                    result = true;
                }
            }

            // The state is set to Canceled here whatever the jobs return, even when no job
            // accepted the cancellation.
            this.NotifyOnNext(new ContentJobPackageStateEvent(this, this.State = ContentJobPackageState.Canceled));

            return result;
        }

        private object _lock;
        protected CancelTokenSource _cancelTokenSource;
        protected bool _disposed;
        protected List<IContentJob<IEvent>> _finishedJobs;
    }
}
