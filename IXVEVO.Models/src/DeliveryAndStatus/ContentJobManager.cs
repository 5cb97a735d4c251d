/*
 * Runs a queue of content jobs grouped into packages. CreateJobPackageAsync builds a package from
 * job config files, adds it to the queue and sets a change event. StartAsync runs a background
 * loop that handles the queue when that event is set, or every second without it. OnNext gets
 * state events from the queue it subscribed to; it wakes the loop and records finished jobs, which
 * the loop later purges while starting pending jobs up to MaxActiveJobs. Shutdown signals the stop
 * event to end the loop, and Dispose waits for the loop to end before it releases the handles and
 * the queue.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Observe;
using IXVEVO.Models.Observe.Interfaces;

#endregion

namespace IXVEVO.Models.DeliveryAndStatus
{
    public class ContentJobManager : Observable<IEvent>, IContentJobManager<IEvent>, IHPObserver<IEvent>
    {
        /// <summary>
        /// Seconds with no queue activity before the loop publishes an Idle event; the constructor
        /// copies it into InactiveJobsTimeoutInSeconds.
        /// </summary>
        private const int DEFAULT_INACTIVE_JOBS_TIMEOUT_SECONDS = 90;
        /// <summary>
        /// Milliseconds the loop waits for a signal before it polls the queue anyway, so purges and
        /// pending jobs still move when no event arrives.
        /// </summary>
        private const int CHECK_JOB_QUEUE_TIMEOUT = 1000;
        /// <summary>
        /// Seconds a finished job stays in the purge list before ProcessQueuedJobs removes it from
        /// the queue.
        /// </summary>
        private const int DELETE_COMPLETED_JOBS_TIMEOUT = 2;
        private const uint DEFAULT_MAX_ACTIVE_JOBS = 3;
        /// <summary>
        /// Maps a finished job's config Uuid to the time it was reported finished; OnNext writes it
        /// and the processing loop reads and prunes it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DateTime> _jobsToPurgeList;
        // ReSharper disable once InconsistentNaming
        private readonly ConcurrentDictionary<Guid, Task<bool>> _runningJobs;
        /// <summary>
        /// Set once by Dispose(bool); the loop leaves its do/while when it sees it.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Manual reset, so it stays signaled until the loop resets it, and a signal set while a
        /// pass is running is not lost.
        /// </summary>
        private ManualResetEvent _jobPkgChangeEvent;
        private ManualResetEvent _stopEvent;
        /// <summary>
        /// True while the StartAsync loop runs; it blocks a second loop and Dispose polls it.
        /// </summary>
        protected bool Running;

        /// <summary>
        /// Subscribing to the queue is what routes job and package state events into OnNext.
        /// </summary>
        public ContentJobManager(IContentJobQueue<IEvent> jobQueue)
        {
            Validator.ThrowIfNull(jobQueue, "jobQueue");
            JobQueue = jobQueue;
            _jobPkgChangeEvent = new ManualResetEvent(false);
            _stopEvent = new ManualResetEvent(false);
            JobQueue.Subscribe(this);
            _jobsToPurgeList = new ConcurrentDictionary<Guid, DateTime>();
            _runningJobs = new ConcurrentDictionary<Guid, Task<bool>>();
            MaxActiveJobs = DEFAULT_MAX_ACTIVE_JOBS;
            InactiveJobsTimeoutInSeconds = DEFAULT_INACTIVE_JOBS_TIMEOUT_SECONDS;
        }

        /// <summary>
        /// Passes false, so only _disposed is set; the handles and the queue are not touched from
        /// the finalizer.
        /// </summary>
        ~ContentJobManager()
        {
            Dispose(false);
        }

        public int InactiveJobsTimeoutInSeconds { get; set; }

        public DeliveryPausedState DeliveryPausedState { get; set; }

        /// <summary>
        /// A new job starts only while the queue's active count is below this; zero stops all new
        /// starts.
        /// </summary>
        public uint MaxActiveJobs { get; set; }

        public int JobDirectoryLifetime { get; set; }

        public IContentJobQueue<IEvent> JobQueue { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Needs a running manager and a non-empty list of config files. It runs on the thread pool
        /// and returns null when no factory is found, when the token is canceled, or when no job
        /// could be built.
        /// </summary>
        public async Task<IContentJobPackage<IEvent>> CreateJobPackageAsync(IJobPackageConfiguration packageConfig,
            ICancelToken cancelToken)
        {
            Validator.ThrowIfCondition<InvalidOperationException>(!Running);
            Validator.ThrowIfNull(packageConfig, "packageConfig");
            Validator.ThrowIfNull(cancelToken, "cancelToken");
            Validator.ThrowIfNullOrEmptyList(packageConfig.JobConfigFiles, "packageConfig.JobConfigFiles");
            return await Task.Run<ContentJobPackage>(async () =>
            {
                ContentJobPackage pkg = null;
                var factory = FactorySingleton.GetFactory(typeof(IContentJob<IEvent>)) as IContentJobFactory;
                if (factory != null)
                {
                    // A token that is already canceled skips building the package.
                    pkg = cancelToken.IsCancellationRequested ? null : new ContentJobPackage(packageConfig);
                    if (pkg != null)
                    {
                        var added = false;
                        foreach (var path in packageConfig.JobConfigFiles)
                        {
                            if (cancelToken.IsCancellationRequested)
                            {
                                break;
                            }
                            // An exception from one config file skips only that file; the
                            // remaining files are still tried.
                            try
                            {
                                var job = await factory
                                    .CreateContentJobAsync(path, cancelToken, DeliveryPausedState);
                                if (job != null)
                                {
                                    pkg.AddJob(job);
                                    added = true;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The package is queued before the event is set, so the woken loop sees
                        // its pending jobs without waiting for the one-second poll.
                        if (added && !cancelToken.IsCancellationRequested)
                        {
                            JobQueue.AddPackage(pkg);
                            _jobPkgChangeEvent.Set();
                        }
                        else
                        {
                            // A canceled package gets the Cancel operation before disposal;
                            // otherwise no job was built and RemoveBadPackage gets it.
                            if (cancelToken.IsCancellationRequested)
                            {
                                pkg.Execute(StateOperation.Cancel);
                            }
                            else
                            {
                                RemoveBadPackage(pkg);
                            }
                            pkg.Dispose();
                            pkg = null;
                        }
                    }
                }
                // If cancellation arrives after the package was queued, the caller still gets null
                // while the package stays in the queue.
                return cancelToken.IsCancellationRequested ? null : pkg;
            });
        }

        /// <summary>
        /// Has no effect unless the loop is running. It shuts the queue down before it sets the
        /// stop event that ends the loop.
        /// </summary>
        public virtual void Shutdown()
        {
            if (Running)
            {
                NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.ShuttingDown));
                JobQueue.Execute(StateOperation.Shutdown);
                _stopEvent.Set();
            }
        }

        /// <summary>
        /// Starting is published and the stop event is reset on the caller's thread. The returned
        /// task yields false at once if a loop already runs; otherwise it completes with true only
        /// after the loop exits.
        /// </summary>
        public virtual async Task<bool> StartAsync(IJobMonitor jobMonitor)
        {
            NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.Starting));
            _stopEvent.Reset();
            return await Task.Run<bool>(() =>
            {
                var process = false;
                if (!Running)
                {
                    process = true;
                    NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.Started));
                    Running = true;
                    if (jobMonitor != null)
                    {
                        // The monitor's start task is not awaited; the monitor runs beside the
                        // loop and is stopped after it.
                        jobMonitor.StartAsync();
                    }
                    var lastEventTime = DateTime.Now;
                    NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.ProcessingJobs));
                    do
                    {
                        // WaitAny returns the index of the signaled handle, the change event first
                        // and the stop event second, or WaitTimeout; any result but the two
                        // handled cases leaves the loop.
                        var idx = WaitHandle.WaitAny(new WaitHandle[] { _jobPkgChangeEvent, _stopEvent }, CHECK_JOB_QUEUE_TIMEOUT);
                        if (idx == (int) WaitHandleReturnValues.WaitSuccess && !_disposed)
                        {
                            // Reset comes before processing, so events raised during this pass set
                            // it again and cause another pass.
                            _jobPkgChangeEvent.Reset();
                            ProcessQueuedJobs();
                            lastEventTime = DateTime.Now;
                        }
                        else if (idx == (int) WaitHandleReturnValues.WaitTimeout && !_disposed)
                        {
                            // True means work was done or jobs remain queued, which keeps
                            // resetting the idle timer.
                            if (ProcessQueuedJobs())
                            {
                                lastEventTime = DateTime.Now;
                            }
                            else
                            {
                                var timeDiff = DateTime.Now - lastEventTime;
                                var totalSecs = timeDiff.TotalSeconds;
                                // With the default of 90 and an empty queue, Idle is published
                                // about every 91 seconds, because lastEventTime restarts after
                                // each notice and checks happen once per second.
                                if (InactiveJobsTimeoutInSeconds < totalSecs)
                                {
                                    lastEventTime = DateTime.Now;
                                    NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.Idle));
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    } while (!_disposed);
                    if (jobMonitor != null)
                    {
                        jobMonitor.Stop();
                    }
                    // Running is cleared last, which releases the spin wait in Dispose.
                    NotifyOnNext(new ContentJobManagerEvent(this, JobManagerState.Shutdown));
                    Running = false;
                }
                return process;
            });
        }

        public virtual void OnCompleted(IHPObservable<IEvent> observable)
        {
            var queue = observable as ContentJobQueue;
        }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
        }

        /// <summary>
        /// Only JobStateEvent is handled. A package in a terminal state, or a job that is Pending
        /// or Resuming, wakes the loop. A job in a terminal state is also scheduled for purge.
        /// </summary>
        public virtual void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            var jobStateEvent = value as JobStateEvent;
            if (jobStateEvent != null)
            {
                var pkg = jobStateEvent.Source as ContentJobPackage;
                if (pkg != null)
                {
                    switch (pkg.State)
                    {
                        case ContentJobPackageState.Completed:
                        case ContentJobPackageState.Canceled:
                        case ContentJobPackageState.Aborted:
                            _jobPkgChangeEvent.Set();
                            break;
                    }
                }
                else
                {
                    var job = jobStateEvent.Source as ContentJob;
                    if (job != null)
                    {
                        switch (job.State)
                        {
                            case ContentJobState.Completed:
                            case ContentJobState.Canceled:
                            case ContentJobState.Aborted:
                                // The indexer overwrites, so a repeated terminal event for the
                                // same job restarts its two-second delay.
                                _jobsToPurgeList[job.JobConfiguration.Uuid] = DateTime.Now;
                                _jobPkgChangeEvent.Set();
                                break;

                            case ContentJobState.Pending:
                            case ContentJobState.Resuming:
                                _jobPkgChangeEvent.Set();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two phases: it purges at most one overdue finished job, then starts at most one
        /// pending job if there is room.
        /// </summary>
        protected virtual bool ProcessQueuedJobs()
        {
            var jobProcessed = false;
            foreach (var kvp in _jobsToPurgeList)
            {
                // delete any completed jobs in the queue
                var timeDiff = DateTime.Now - kvp.Value;
                // A job reported finished at 10:00:00 is purged on the first pass after 10:00:02.
                if (timeDiff.TotalSeconds > DELETE_COMPLETED_JOBS_TIMEOUT)
                {
                    IContentJob<IEvent> job;
                    var jobRemoved = false;
                    // A job with KeepObjectAlive, or one no longer in the queue, keeps its purge
                    // entry and is checked again on every pass.
                    if (JobQueue.Jobs.TryGetValue(kvp.Key, out job) && job != null && !job.KeepObjectAlive)
                    {
                        jobRemoved = true;
                        // Runs before the queue removal and drops the job's task entry, so its
                        // Uuid is not treated as running.
                        JobRemoved(job);
                        jobProcessed = JobQueue.RemoveJob(job);
                    }
                    if (jobRemoved)
                    {
                        DateTime time;
                        _jobsToPurgeList.TryRemove(kvp.Key, out time);
                        // Leaving the loop ends this purge phase; other overdue entries wait for
                        // later passes.
                        break;  // break out and see if we can get some more jobs from the queue
                    }
                }
            }

            // get next pending job and start it if we have an open spot
            if (JobQueue.GetActiveJobCount() < MaxActiveJobs)
            {
                // Get the next job to run

                var job = JobQueue.GetQueuedJobByState(ContentJobState.Pending);

                // Tasks that finished in any way, normal completion included, are cleared here so
                // their Uuids no longer block a start.
                if (job != null)
                {
                    // Remove any jobs that ended abnormally
                    foreach (var kvp in _runningJobs)
                    {
                        var runningJob = kvp.Value;
                        if (runningJob != null)
                        {
                            if (runningJob.IsCompleted || runningJob.IsCanceled || runningJob.IsFaulted)
                            {
                                _runningJobs.TryRemove(kvp.Key, out runningJob);
                            }
                        }
                    }

                    // A job whose Uuid still has a live task is skipped, so a pending job picked
                    // on two passes in a row is not started twice.
                    Task<bool> result;

                    // if the package job is not currently being processed, then see if we can run it
                    if (!_runningJobs.TryGetValue(job.JobConfiguration.Uuid, out result) &&
                        CanJobBeDelivered(job))
                    {
                        // The task is stored as soon as it is returned, before it finishes.
                        _runningJobs.TryAdd(job.JobConfiguration.Uuid,
                            StartPackageJobAsync(job));
                    }
                    // Set whenever a pending job exists, even if it was not started, so the loop
                    // counts it as activity.
                    jobProcessed = true;
                }
            }
            // A non-empty queue also counts as activity, so Idle can only fire when the queue is
            // empty.
            return jobProcessed || JobQueue.Jobs.Count > 0;
        }

        /// <summary>
        /// Finds the job's package and lets it start the job; gives false when the queue has no
        /// package for the job.
        /// </summary>
        protected virtual async Task<bool> StartPackageJobAsync(IContentJob<IEvent> job)
        {
            var jobProcessed = false;
            var pkg = JobQueue.GetJobPackage(job);
            if (pkg != null)
            {
                jobProcessed = await pkg.StartJobAsync(job);
            }
            return jobProcessed;
        }

        /// <summary>
        /// Override hook; this version only forgets the job's task entry.
        /// </summary>
        protected virtual void JobRemoved(IContentJob<IEvent> job)
        {
            Task<bool> task;
            _runningJobs.TryRemove(job.JobConfiguration.Uuid, out task);
        }

        /// <summary>
        /// Shuts down first and spins until the loop clears Running, so the loop neither waits on
        /// disposed handles nor reads a null queue. If the loop never started, Running is already
        /// false and the spin ends at once.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_stopEvent",
            Justification = "handled by DisposeObject call")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
            MessageId = "_jobPkgChangeEvent")]
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // A running loop is shut down and waited for first, so it neither waits on
                    // the disposed handles nor reads the cleared JobQueue.
                    Shutdown();
                    SpinWait.SpinUntil(() => !Running);
                    // Dispose of ManagedResources
                    ObjectExtension.DisposeObject(ref _jobPkgChangeEvent);
                    ObjectExtension.DisposeObject(ref _stopEvent);
                    JobQueue.TryDisposeObject();
                    JobQueue = null;
                }
                // Set on both paths, so a later call does nothing.
                _disposed = true;
            }
        }

        /// <summary>
        /// False for a null job or a null delivery; otherwise the delivery decides.
        /// </summary>
        protected virtual bool CanJobBeDelivered(IContentJob<IEvent> pkgJob)
        {
            return pkgJob != null && pkgJob.JobDelivery != null && pkgJob.JobDelivery.CanDeliverJob();
        }

        /// <summary>
        /// Called when no job could be built for a package; it does nothing in this class.
        /// </summary>
        protected virtual void RemoveBadPackage(ContentJobPackage pkg)
        {
        }
    }
}
