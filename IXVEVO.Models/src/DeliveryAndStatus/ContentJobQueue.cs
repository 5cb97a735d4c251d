namespace IXVEVO.Models.DeliveryAndStatus
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading.Tasks;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Events;
    using IXVEVO.Models.DeliveryAndStatus.Interfaces;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Observe;
    using IXVEVO.Models.Observe.Interfaces;

    /// <summary>
    /// This component manages a queue of jobs and packages.
    /// Packages are a collection of jobs. All jobs are tracked by Uuid within this queue.
    /// </summary>	
    public class ContentJobQueue : Observable<IEvent>, IContentJobQueue<IEvent>, IHPObserver<IEvent>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentJobQueue" /> class.
        /// </summary>
        public ContentJobQueue()
        {
            _packageQueue = new ConcurrentDictionary<Guid, IContentJobPackage<IEvent>>();
            _jobQueue = new ConcurrentDictionary<Guid, IContentJob<IEvent>>();
            _jobIdToPackageId = new ConcurrentDictionary<Guid, Guid>();
            _suspendedPackages = new ConcurrentDictionary<Guid, IContentJobPackage<IEvent>>();
        }

        /// <summary>
        /// Gets the jobs collection.
        /// </summary>
        /// <value>
        /// The jobs.
        /// </value>
        public ConcurrentDictionary<Guid, IContentJob<IEvent>> Jobs
        {
            get
            {
                return _jobQueue;
            }
        }

        /// <summary>
        /// Gets the packages collection.
        /// </summary>
        /// <value>
        /// The packages.
        /// </value>
        public ConcurrentDictionary<Guid, IContentJobPackage<IEvent>> Packages
        {
            get
            {
                return _packageQueue;
            }
        }

        /// <summary>
        /// Call this method for upon clean-up of this instance..
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Add the job package to the queue.
        /// </summary>
        /// <param name="jobPackage">The job package.</param>
        public void AddPackage(IContentJobPackage<IEvent> jobPackage)
        {
            // Packages are keyed by Uuid; adding a package that is already present does nothing,
            // so its jobs are not registered a second time.
            if (_packageQueue.TryAdd(jobPackage.Uuid, jobPackage))
            {
                // Just subscribe - no need for further distribution of state changes
                // than via this queue.
                NotifyOnNext(new ContentJobPackageStateEvent(jobPackage, ContentJobPackageState.Pending));

                // The package is subscribed before its jobs are registered, so job events raised
                // during registration reach this queue.
                jobPackage.Subscribe(this);

                // Ensure the state is up-to-date within this queue for the new job package.
                foreach (var job in jobPackage.ContentJobs)
                {
                    // AddPackageJob calls jobPackage.AddJob again for jobs the package already
                    // holds. The package's TryAdd ignores that duplicate, so the job is not
                    // subscribed twice.
                    AddPackageJob(jobPackage, job.Value);
                }
            }
        }

        /// <summary>
        /// Add an job that belongs to a corresponding job package.
        /// </summary>
        /// <remarks>
        /// Note that a job may be added to this queue for tracking purposes.
        /// </remarks>
        /// <param name="jobPackage">The job package.</param>
        /// <param name="job">The job.</param>
        public void AddPackageJob(IContentJobPackage<IEvent> jobPackage, IContentJob<IEvent> job)
        {
            // Add this job to the queue if need be.
            if (_jobQueue.TryAdd(job.JobConfiguration.Uuid, job))
            {
                // Maintain a separate map of package to job id's for quick look-up.
                _jobIdToPackageId.TryAdd(job.JobConfiguration.Uuid, jobPackage.Uuid);

                // The job is attached to the package only when it is new to this queue. A job
                // already tracked under another package is not moved.
                jobPackage.AddJob(job);

                NotifyOnNext(new JobStateEvent(job, ContentJobState.Initialized));
            }
        }

        /// <summary>
        /// Holds the package's jobs out of scheduling until ResumeSuspendedJobsAsync.
        /// </summary>
        /// <param name="jobPackage">The job package.</param>
        public void SuspendJobPackage(IContentJobPackage<IEvent> jobPackage)
        {
            Validator.ThrowIfNull(jobPackage, nameof(jobPackage));
            _suspendedPackages.TryAdd(jobPackage.Uuid, jobPackage);
        }

        /// <summary>
        /// Returns the jobs of every suspended package to Pending, which raises their JobStateEvent.
        /// </summary>
        public Task ResumeSuspendedJobsAsync()
        {
            return Task.Run(() =>
            {
                foreach (var packageId in _suspendedPackages.Keys)
                {
                    IContentJobPackage<IEvent> package;
                    if (_suspendedPackages.TryRemove(packageId, out package))
                    {
                        foreach (var job in package.ContentJobs.Values)
                        {
                            job.Execute(StateOperation.Pending);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Executes the specified operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public bool Execute(StateOperation operation)
        {
            bool result = false;

            switch (operation)
            {
                case StateOperation.Shutdown:
                    // ToList forces every job to receive Shutdown. A bare All would stop at the
                    // first false and leave the remaining jobs running. With no jobs the result is
                    // true.
                    result = Jobs.Values.Select(contentJob => contentJob.Execute(StateOperation.Shutdown)).ToList().All(opResult => opResult);
                    break;
                // Every operation other than Shutdown is ignored and reports false.
                default:
                    break;
            }

            return result;
        }

        public void OnCompleted(IHPObservable<IEvent> observable)
        {
            // Job completion is checked first; other observables are treated as packages, and
            // anything else is dropped.
            var contentJob = observable as ContentJob;
            if (contentJob != null)
            {
                NotifyOnNext(new JobStateEvent(contentJob, contentJob.State));
            }
            else
            {
                var package = observable as ContentJobPackage;
                if (package != null)
                {
                    NotifyOnNext(new ContentJobPackageStateEvent(package, package.State));
                }
            }
        }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            this.NotifyOnError(error);
        }

        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            this.NotifyOnNext(value);
        }

        /// <summary>
        /// Removes the job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns>true if the job was removed from the queue.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="job"/> is <c>null</c>.</exception>
        public bool RemoveJob(IContentJob<IEvent> job)
        {
            Validator.ThrowIfNull(job, nameof(job));

            // Deleting is announced even if the job is not in the queue, in which case no Deleted
            // event follows.
            NotifyOnNext(new JobStateEvent(job, ContentJobState.Deleting));

            IContentJob<IEvent> temp;
            var removed = _jobQueue.TryRemove(job.JobConfiguration.Uuid, out temp);

            if (removed)
            {
                NotifyOnNext(new JobStateEvent(job, ContentJobState.Deleted));

                // Remove the job from the job id to package id list too.
                Guid packageId;
                _jobIdToPackageId.TryRemove(job.JobConfiguration.Uuid, out packageId);

                IContentJobPackage<IEvent> package;
                // Guid.Empty means no package mapping was found, so there is no package to tidy
                // up.
                if (!packageId.Equals(Guid.Empty))
                {
                    if (_packageQueue.TryGetValue(packageId, out package))
                    {
                        if (package != null)
                        {
                            bool jobFound = false;
                            IContentJob<IEvent> testJob;
                            // The package is disposed and removed only when none of its jobs is
                            // still in this queue. For example, a package with jobs A and B stays
                            // until both A and B are removed.
                            foreach (var jobId in package.ContentJobs.Keys)
                            {
                                if (_jobQueue.TryGetValue(jobId, out testJob))
                                {
                                    jobFound = true;
                                    break;
                                }
                            }

                            if (!jobFound)
                            {
                                package.Dispose();
                                _packageQueue.TryRemove(packageId, out package);
                            }
                        }
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Gets a queued <see cref="ContentJob" /> by it state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        public IContentJob<IEvent> GetQueuedJobByState(ContentJobState state)
        {
            IContentJob<IEvent> candidate = null;

            // Returns the job in the given state with the earliest Created time, or null if none
            // match. When Created times are equal, the job seen first is kept, and
            // ConcurrentDictionary enumeration order is not defined.
            foreach (var job in _jobQueue.Values)
            {
                Guid packageId;
                if (job.State == state && !(_jobIdToPackageId.TryGetValue(job.JobConfiguration.Uuid, out packageId) && _suspendedPackages.ContainsKey(packageId)))
                {
                    if (candidate == null || job.Created < candidate.Created)
                    {
                        candidate = job;
                    }
                }
            }

            return candidate;
        }

        /// <summary>
        /// Gets the <see cref="IContentJobPackage{IEvent}" /> that holds the specified job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns></returns>
        public IContentJobPackage<IEvent> GetJobPackage(IContentJob<IEvent> job)
        {
            IContentJobPackage<IEvent> package = null;
            Guid packageId;
            // Returns null when the job has no package mapping or its package has already been
            // removed.
            if (_jobIdToPackageId.TryGetValue(job.JobConfiguration.Uuid, out packageId))
            {
                _packageQueue.TryGetValue(packageId, out package);
            }

            return package;
        }

        /// <summary>
        /// Gets the active jobs.
        /// </summary>
        /// <returns></returns>
        public uint GetActiveJobCount()
        {
            uint activeJobs = 0;

            foreach (var job in _jobQueue.Values)
            {
                // Every state not listed here counts as active, including Deleting and any states
                // added later.
                switch (job.State)
                {
                    case ContentJobState.Completed:
                    case ContentJobState.Canceled:
                    case ContentJobState.Pausing:
                    case ContentJobState.Paused:
                    case ContentJobState.Deleted:
                    case ContentJobState.Pending:
                        break;
                    default:
                        ++activeJobs;
                        break;
                }
            }

            return activeJobs;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Packages dispose their own jobs, so a job can be disposed both here and in
                    // the job loop below. This relies on job Dispose tolerating repeated calls.
                    foreach (var package in _packageQueue.Values)
                    {
                        if (package != null)
                        {
                            package.Dispose();
                        }
                    }

                    foreach (var job in _jobQueue.Values)
                    {
                        if (job != null)
                        {
                            job.Dispose();
                        }
                    }
                }

                _disposed = true;
            }
        }

        readonly ConcurrentDictionary<Guid, IContentJobPackage<IEvent>> _packageQueue;

        readonly ConcurrentDictionary<Guid, Guid> _jobIdToPackageId;

        readonly ConcurrentDictionary<Guid, IContentJobPackage<IEvent>> _suspendedPackages;

        /// <summary>
        /// The job queue
        /// Maps the job id to the job it self.
        /// </summary>
        readonly ConcurrentDictionary<Guid, IContentJob<IEvent>> _jobQueue;

        bool _disposed;
    }
}
