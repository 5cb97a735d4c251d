/*
 * Defines the state enums and contracts for the content-job pipeline. A job manager exposes a
 * queue of job packages, each package holds jobs in a Guid-keyed map, and each job carries a
 * configuration, settings and a job delivery. Jobs, packages, filters and deliveries report a
 * state with created, started and completed times through IActionState, and accept StateOperation
 * commands through IStateOperation. Content comes from an IContentSource stream and passes through
 * IContentJobFilter stages that each take a read and a write stream; a filter factory builds these
 * stages from a job configuration. Factories turn configuration strings into job configurations
 * and jobs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Factory.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Core.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network.Interfaces;
using IXVEVO.Models.Streams.Interfaces;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Interfaces
{
    /// <summary>
    /// Started is 2 and Canceling is 4, so InProcess and CancelInProcess hold the same values.
    /// ToString cannot tell the paired names apart, and a switch with case labels for both names of
    /// one value fails to compile.
    /// </summary>
    public enum ContentJobPackageState
    {
        Initializing,
        Starting,
        Started,
        Completed,
        Canceling,
        Canceled,
        Pending,
        Error,
        Aborted,
        InProcess = Started,
        CancelInProcess = Canceling
    }

    /// <summary>
    /// Values run from 0 to 14 in declaration order and the four aliases reuse them; Finished
    /// equals WriteComplete (8), not Completed (1).
    /// </summary>
    public enum FilterState
    {
        Initializing,
        Completed,
        Canceled,
        Starting,
        Started,
        Reading,
        ReadComplete,
        Writing,
        WriteComplete,
        Processing,
        Processed,
        Error,
        Canceling,
        Aborted,
        Ready,
        Read = ReadComplete,
        Failed = Error,
        ProcessingData = Processing,
        Finished = WriteComplete
    }

    /// <summary>
    /// Completed is first, so it is 0 and the value of any unset ContentJobState field, which also
    /// reads as Successful or Complete.
    /// </summary>
    public enum ContentJobState
    {
        // State mirrors delivery device state
        Completed,
        Canceled,
        Starting,
        Started,
        Processing,
        Processed,
        Sending,
        SendComplete,
        Error,
        Pausing,
        Paused,
        Resuming,
        Restarting,
        Canceling,
        Deleting,
        Deleted,
        Shutdown,
        Ready,
        Aborted,
        Pending,
        Offline,
        NeedsAssistance,
        FatalError,

        // States the desktop view models name that the engine has no counterpart for.
        Initialized,    // Raised by the queue when a job is added to it.
        /// <summary>
        /// UserCancelling (24) is a value of its own, separate from Canceling and its alias
        /// Cancelling (13).
        /// </summary>
        UserCancelling,
        JobExpired,
        Rasterizing,
        Scaling,
        Spooling,
        WaitingOnApp,
        Retrying,
        StartPending,
        JobQueued,
        FailedPaused,

        // The view models' names for the states above.
        Successful = Completed,
        Complete = Completed,
        UserCancelled = Canceled,
        Cancelling = Canceling,
        SystemCancelled = Shutdown,
        ProcessingInputFile = Started,
        Delivering = Sending,
        /// <summary>
        /// UserPaused aliases Pausing (9), not Paused (10), and FailedRetry below aliases
        /// FatalError (22) rather than Error (8).
        /// </summary>
        UserPaused = Pausing,
        WirelessDirectPassphrase = NeedsAssistance,
        ErrorOffline = Offline,
        Failed = Error,
        FailedRetry = FatalError,
        MaximumRetryDuration = Aborted
    }

    /// <summary>
    /// These are the commands passed to Execute on any IStateOperation; Cancel is 0, the default.
    /// </summary>
    public enum StateOperation
    {
        Cancel,
        Pause,
        Shutdown,
        Resume,
        Pending,
        Restart,
        Release         // The view is done with the job; its keep-alive is already released.
    }

    /// <summary>
    /// TState is covariant, but variance applies only to reference types, so
    /// IActionState&lt;DeliveryState&gt; does not convert to IActionState&lt;object&gt;.
    /// </summary>
    public interface IActionState<out TState>
    {
        DateTime Created { get; }

        DateTime Started { get; }

        DateTime Completed { get; }

        TState State { get; }
    }

    public interface IStateOperation
    {
        bool Execute(StateOperation operation);
    }

    public interface IContentJobManager<T> : IHPObservable<T> where T : IEvent
    {
        IContentJobQueue<IEvent> JobQueue { get; }

        int InactiveJobsTimeoutInSeconds { get; set; }

        DeliveryPausedState DeliveryPausedState { get; set; }

        /// <summary>
        /// The package is created from an IJobPackageConfiguration, which lists the job config
        /// files and source files it covers.
        /// </summary>
        Task<IContentJobPackage<T>> CreateJobPackageAsync(IJobPackageConfiguration packageConfig,
            ICancelToken cancelToken);

        void Shutdown();

        Task<bool> StartAsync(IJobMonitor jobMonitor);
    }

    public interface IContentJobPackage<T> : IActionState<ContentJobPackageState>, IStateOperation,
        IHPObservable<T>, IDisposable where T : IEvent
    {
        int JobCount { get; }

        string Name { get; }

        Guid Uuid { get; }

        /// <summary>
        /// Exposed as a ConcurrentDictionary keyed by Guid, so it can be read and changed from
        /// several threads without outside locking.
        /// </summary>
        ConcurrentDictionary<Guid, IContentJob<IEvent>> ContentJobs { get; }

        void AddJob(IContentJob<IEvent> job);

        Task<bool> StartJobAsync(IContentJob<IEvent> job);

        IContentJob<T> GetJob(Guid uuid);
    }

    public interface IContentJobQueue<T> : IHPObservable<T>, IStateOperation
        where T : IEvent
    {
        /// <summary>
        /// Packages and Jobs are separate Guid-keyed concurrent maps, and GetJobPackage maps a job
        /// back to its package.
        /// </summary>
        ConcurrentDictionary<Guid, IContentJobPackage<IEvent>> Packages { get; }

        ConcurrentDictionary<Guid, IContentJob<IEvent>> Jobs { get; }

        void AddPackage(IContentJobPackage<T> jobPackage);

        void AddPackageJob(IContentJobPackage<T> jobPackage, IContentJob<T> job);

        void SuspendJobPackage(IContentJobPackage<T> jobPackage);

        Task ResumeSuspendedJobsAsync();

        bool RemoveJob(IContentJob<T> job);

        IContentJob<T> GetQueuedJobByState(ContentJobState state);

        IContentJobPackage<T> GetJobPackage(IContentJob<T> job);

        uint GetActiveJobCount();
    }

    public interface IContentJob<T> : IActionState<ContentJobState>, IStateOperation,
        IHPObservable<T>, IDisposable, IKeepAlive
        where T : IEvent
    {
        IJobConfiguration JobConfiguration { get; }

        ISettings Settings { get; }

        IContentJobDelivery<IEvent> JobDelivery { get; }

        uint Size { get; }

        string DeliveryStatusData { get; }

        bool IsFatalErrorActive { get; }

        bool IsJobComplete { get; }

        Task<bool> ProcessContentAsync(IContentSource contentSource);
    }

    public interface IContentSource
    {
        List<IDocument> Documents { get; }

        /// <summary>
        /// Each call yields a disposable read stream, which the caller should dispose once reading
        /// ends.
        /// </summary>
        Task<IDisposableDataReadStream> CreateStreamAsync(ICancelToken cancelToken);

        void AddDocument(IDocument doc);
    }

    public interface IContentSourceFactory : IFactory
    {
        Task<IContentSource> CreateContentSourceAsync(IJobPackageConfiguration pkgConfig, ISettings settings);
    }

    public interface IContentJobFactory : IFactory
    {
        /// <summary>
        /// Takes the job configuration as a string, the same input
        /// IJobConfigFactory.CreateJobConfig parses. It also takes the delivery paused state that
        /// IContentJobDeliveryFactory.CreateJobDelivery receives.
        /// </summary>
        Task<IContentJob<IEvent>> CreateContentJobAsync(string jobConfig, ICancelToken cancelToken,
            DeliveryPausedState deliveryPausedState);
    }

    public interface IContentJobFilterFactory : IFactory
    {
        /// <summary>
        /// Builds the filter list for one job configuration; each filter's StartAsync pairs a read
        /// stream with a write stream.
        /// </summary>
        List<IContentJobFilter<IEvent>> CreateFiltersList(IJobConfiguration jobConfig, ICancelToken cancelToken);
    }

    // Filters may emit events for phases of filter processing as well as starting a write operation on provided output stream
    public interface IContentJobFilter<T> : IActionState<FilterState>, IStateOperation, IHPObservable<T>
        where T : IEvent
    {
        String MimeType { get; }

        Task<bool> StartAsync(IDataReadStream read, IDataWriteStream write, ICancelToken cancelToken);
    }

    public interface IJobConfigFactory : IFactory
    {
        IJobConfiguration CreateJobConfig(string jobConfig);
    }

    public interface IJobConfiguration
    {
        Guid Uuid { get; }

        string MimeType { get; }

        string JobName { get; }

        string ContentFolder { get; }

        string SourceFile { get; }

        string DestFile { get; }

        int PageCount { get; }

        string JobTicketFile { get; }

        string JobConfigFile { get; }
    }

    public interface IJobMonitor
    {
        Task StartAsync();

        void Stop();

        bool IsAnotherMonitorRunning();
    }

    public interface IJobPackageConfiguration
    {
        Guid Uuid { get; }

        string Name { get; }

        List<String> JobConfigFiles { get; }

        List<String> SourceFiles { get; }

        String ConfigSource { get; }

        void AddJobConfig(string jobConfig);

        void AddSourceFile(string sourceFile);
    }

    public interface ISettings
    {
        string Source { get; }
    }

    public interface IDocument
    {
        String Name { get; }

        String Source { get; }
    }
}
