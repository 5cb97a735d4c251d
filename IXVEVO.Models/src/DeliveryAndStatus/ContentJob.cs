/*
 * Runs one content job: the source stream goes through a chain of filters joined by synchronized
 * streams, and the last read side is handed to a delivery object. The job then waits for every
 * filter task and settles a final state. The job observes its filters and its delivery, turns
 * their state events into its own ContentJobState, and publishes JobStateEvent and
 * JobProgressEvent to its own observers. Commands arrive through Execute. They share the cancel
 * token source, the run phase and the final-state flag with the running ProcessContentAsync, so a
 * command's effect depends on how far the run has got. Streams are kept for reuse on a rerun once
 * the last filter has completed.
 */
namespace IXVEVO.Models.DeliveryAndStatus
{
    using IXVEVO.Models.Cancellation;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.Core.Interfaces;
    using IXVEVO.Models.Core.Vocabulary;
    using IXVEVO.Models.DeliveryAndStatus.Delivery;
    using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
    using IXVEVO.Models.DeliveryAndStatus.Events;
    using IXVEVO.Models.DeliveryAndStatus.Interfaces;
    using IXVEVO.Models.Events;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Factory;
    using IXVEVO.Models.Observe;
    using IXVEVO.Models.Observe.Interfaces;
    using IXVEVO.Models.Streams.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// The job is both an observable of IEvent and an observer: filters and the delivery report to
    /// it through OnNext and OnError, and it republishes job-level events.
    /// </summary>
    public class ContentJob : Observable<IEvent>, IContentJob<IEvent>, IHPObserver<IEvent>
    {
        /// <summary>
        /// The run phase, kept apart from the public State. Only ProcessingStarted counts as a
        /// running job; the other two both read as complete.
        /// </summary>
        private enum JobProcessingState
        {
            ProcessingNotStarted,
            ProcessingStarted,
            ProcessingComplete
        }

        /// <summary>
        /// Reference count that is raised for the length of a run and for the length of a Cancel
        /// call.
        /// </summary>
        private readonly KeepAlive _keepAlive;

        /// <summary>
        /// The last filter, but only if it is a ContentJobFilter; otherwise null. Progress reports
        /// and stream reuse both need it to be set.
        /// </summary>
        private ContentJobFilter _lastFilter;

        /// <summary>
        /// Holds the first object that reported an error. A later source does not replace it, and
        /// only that same reference can clear it. It is reset at the start of each run.
        /// </summary>
        private object _errorObjectSource;

        private JobProcessingState _jobProcessingState;

        /// <summary>
        /// While true, the State setter drops every write. SetFinalState sets it; a new run or a
        /// restart clears it.
        /// </summary>
        private bool _stateIsFinal;

        private ContentJobState _state;

        /// <summary>
        /// One source serves every filter task and the delivery of a run. Only RestartJob replaces
        /// it, so a run started after Cancel, Shutdown or a fatal error without a restart gets the
        /// same source that was canceled.
        /// </summary>
        private CancelTokenSource _cancelTokenSource;

        private readonly ISettings _intent;

        private readonly IJobConfiguration _jobConfig;

        private IContentJobDelivery<IEvent> _jobDelivery;

        private readonly List<IContentJobFilter<IEvent>> _jobFilters;

        private bool _disposed;

        /// <summary>
        /// Holds the source stream and every synchronized stream made for the current chain.
        /// ResetFilterStreams disposes and empties it.
        /// </summary>
        private List<IDisposable> _disposeStreamList;

        /// <summary>
        /// The read side of the last synchronized stream, which is what delivery consumes. If the
        /// chain loop stopped early on cancellation, it holds the input stream of the filter where
        /// the loop stopped.
        /// </summary>
        private IDataReadStream _deliveryStream;

        /// <summary>
        /// Set by StartJobLogger. Filters and the delivery are subscribed to it only when they are
        /// observed after that call.
        /// </summary>
        private IContentJobEventLogger _eventLogger;

        /// <summary>
        /// Stores the filter list itself, not a copy, and needs at least one filter. Nothing is
        /// opened here; streams are built by the first ProcessContentAsync.
        /// </summary>
        public ContentJob(IContentJobDelivery<IEvent> jobDelivery, List<IContentJobFilter<IEvent>> filters, IJobConfiguration jobConfig, DeliveryPausedState initialPausedState)
        {
            Validator.ThrowIfNull(jobDelivery, "jobDelivery");
            Validator.ThrowIfNullOrEmptyList(filters, "filters");
            Validator.ThrowIfNull(jobConfig, "jobConfig");

            // Paused maps to Paused; every other initial value maps to Pending.
            State = initialPausedState == DeliveryPausedState.Paused ? ContentJobState.Paused : ContentJobState.Pending;
            Created = DateTime.Now;

            _cancelTokenSource = new CancelTokenSource();
            _jobConfig = jobConfig;

            _jobDelivery = jobDelivery;
            _jobFilters = filters;

            _intent = new Settings(jobConfig.JobTicketFile);
            _keepAlive = new KeepAlive();
            DeliveryStatusData = string.Empty;
            IsFatalErrorActive = false;

            _jobProcessingState = JobProcessingState.ProcessingNotStarted;
            _disposeStreamList = new List<IDisposable>();
        }

        public IJobConfiguration JobConfiguration
        {
            get
            {
                return _jobConfig;
            }
        }

        public ISettings Settings
        {
            get
            {
                return _intent;
            }
        }

        public IContentJobDelivery<IEvent> JobDelivery
        {
            get
            {
                return _jobDelivery;
            }
        }

        public DateTime Created { get; protected set; }

        public DateTime Started { get; protected set; }

        public DateTime Completed { get; protected set; }

        /// <summary>
        /// An assignment expression yields the assigned value. Events built as JobStateEvent(this,
        /// State = x) therefore carry x even when the job is final and the setter dropped the
        /// write.
        /// </summary>
        public ContentJobState State
        {
            get
            {
                return _state;
            }

            private set
            {
                if (!_stateIsFinal)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        /// Length of the source stream in bytes, found by seeking to its end, and cast to uint.
        /// </summary>
        public uint SourceSize { get; private set; }

        /// <summary>
        /// True once the last filter has reported Completed. A later Writing or WriteComplete
        /// report from that filter sets it back to false.
        /// </summary>
        public bool FiltersComplete { get; private set; }

        /// <summary>
        /// Bytes written by the last filter, as of the most recent progress report.
        /// </summary>
        public uint Size { get; private set; }

        public long ReferenceCount { get { return _keepAlive.ReferenceCount; } }

        public bool KeepObjectAlive { get { return _keepAlive.KeepObjectAlive; } }

        /// <summary>
        /// The last XML taken from an XMLStatusEvent, or the endpoint status read when the delivery
        /// reports an error. A restart empties it.
        /// </summary>
        public string DeliveryStatusData { get; private set; }

        /// <summary>
        /// Set only by a filter error. While true, Pause, Resume and RestartJob refuse to run, and
        /// every filter or delivery state event is ignored.
        /// </summary>
        public bool IsFatalErrorActive { get; private set; }

        /// <summary>
        /// True before the first run as well as after a run. It is false only between the start and
        /// the end of ProcessContentAsync.
        /// </summary>
        public bool IsJobComplete
        {
            get
            {
                return _jobProcessingState != JobProcessingState.ProcessingStarted;
            }
        }

        /// <summary>
        /// Runs one command and returns whether it took effect. Shutdown and Pending always
        /// succeed. An operation value outside the switch returns false and raises no event. On
        /// success one more JobStateEvent with the resulting State follows any events the command
        /// raised itself; for example, Cancel on an idle job raises Canceling, then Canceled, and
        /// then this Canceled again.
        /// </summary>
        public bool Execute(StateOperation operation)
        {
            bool result = false;
            switch (operation)
            {
                case StateOperation.Cancel:
                    {
                        result = Cancel();
                        break;
                    }

                case StateOperation.Pause:
                    {
                        result = Pause();
                        break;
                    }

                case StateOperation.Resume:
                    {
                        result = Resume();
                        break;
                    }

                case StateOperation.Shutdown:
                    {
                        Shutdown();
                        result = true;
                        break;
                    }

                case StateOperation.Pending:
                    {
                        State = ContentJobState.Pending;
                        result = true;
                        break;
                    }

                case StateOperation.Restart:
                    {
                        result = RestartJob();
                        break;
                    }
            }

            if(result)
            {
                NotifyOnNext(new JobStateEvent(this, State));
            }

            return result;
        }

        /// <summary>
        /// Raises the keep-alive count for the whole run and marks the job as running. It then
        /// builds or reuses the filter chain, delivers, waits for the filter tasks and settles the
        /// state. The result is true only if delivery succeeded and every filter task started in
        /// this call returned true.
        /// </summary>
        public async Task<bool> ProcessContentAsync(IContentSource contentSource)
        {
            Validator.ThrowIfNull(contentSource, "contentSource");
            IncrementKeepAlive();
            _jobProcessingState = JobProcessingState.ProcessingStarted;
            _errorObjectSource = null;
            // Clearing the final flag lets this run's states be stored after a previous Completed
            // or Canceled.
            _stateIsFinal = false;

            Started = DateTime.Now;
            NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Started));

            var processingTasksList = new List<Task<bool>>();
            var cancelToken = _cancelTokenSource.Token;
            bool success = false;

            // The chain is rebuilt unless the previous run left a ContentJobFilter as the last
            // filter, that filter reported Completed, and a delivery stream exists. On reuse no
            // filter task is started, so success rests on delivery alone.
            if(_lastFilter == null || !FiltersComplete || _deliveryStream == null)
            {
                ResetFilterStreams();

                // create the streams for processing and delivering the content
                var stream = await contentSource.CreateStreamAsync(cancelToken);

                // If the source gives no stream, nothing is built, _deliveryStream stays null,
                // delivery is skipped, and the run returns false.
                if(stream != null)
                {
                    IDataReadStream filterStream = stream;
                    var streamFactory = Validator.SafeCast<IDataStreamFactory>(FactorySingleton.GetFactory(typeof(ISynchronizedDataStream)));
                    int filterIndex = 0;
                    _disposeStreamList.Add(stream);

                    // chain the filters, each one reads what the previous one wrote
                    foreach(var filter in _jobFilters)
                    {
                        StartObservingObject(filter);
                        var mimeType = PrintTicketMimeTypes.ToDocMimeType(filter.MimeType);
                        // Post-increment: the first filter gets index 0 and its file name is the
                        // content folder, the Uuid, "-0" and the extension for its mime type;
                        // filterIndex becomes 1 afterwards.
                        var interFilterStream = CreateInterFilterStream(filterIndex++, mimeType);
                        var syncStream = streamFactory.CreateDataStreamFromSource(mimeType, interFilterStream, false);
                        _disposeStreamList.Add(syncStream);

                        // filterIndex is 1 only on the first pass, when filterStream is still the
                        // source stream. For a 5000-byte source, SourceSize becomes 5000 and the
                        // stream is rewound for the first filter.
                        if(filterIndex == 1 && filterStream != null)
                        {
                            SourceSize = (uint)filterStream.Seek(0, SeekOrigin.End);
                            filterStream.Seek(0, SeekOrigin.Begin);
                        }

                        // Tasks are not awaited here, so all filters run at once, each reading the
                        // read side of the previous filter's synchronized stream while that filter
                        // writes it.
                        processingTasksList.Add(filter.StartAsync(filterStream, syncStream.GetWriteStream(), cancelToken));
                        // The current filter has already started; later filters never start, and
                        // the cancel check further on also skips delivery.
                        if(cancelToken.IsCancellationRequested)
                        {
                            break;
                        }

                        filterStream = syncStream.GetReadStream();
                    }

                    // Last() cannot throw because the constructor requires a non-empty list. The
                    // `as` yields null for any other filter type, which turns off progress
                    // reporting and reuse.
                    _lastFilter = _jobFilters.Last() as ContentJobFilter;
                    _deliveryStream = filterStream;
                    StartObservingObject(_jobDelivery);
                }
            }
            else
            {
                // A reused stream is rewound so delivery sends it again from the start.
                _deliveryStream.Seek(0, SeekOrigin.Begin);
            }

            if(_deliveryStream != null && !cancelToken.IsCancellationRequested)
            {
                success = await _jobDelivery.DeliverAsync(_deliveryStream, cancelToken);
            }

            // make sure all of our tasks for the job are complete
            foreach(var task in processingTasksList)
            {
                bool taskResult = false;
                try
                {
                    // Every task is awaited, even after a failure, so no filter is still running
                    // when Completed is stamped.
                    taskResult = await task;
                }
                catch(Exception)
                {
                    // a failed or canceled filter counts as a failed task; the job still finishes
                }

                // Once success is false it stays false. A task that threw counts as false through
                // the default taskResult.
                if(success)
                {
                    success = success && taskResult;
                }
            }

            Completed = DateTime.Now;
            _jobProcessingState = JobProcessingState.ProcessingComplete;

            // Completed is set only for a successful run outside Error and FatalError, and
            // Canceling becomes Canceled. Any other state stays as it is and is not made final. If
            // Shutdown already made the job final, Completed is dropped and Shutdown remains.
            if(success && State != ContentJobState.Error && State != ContentJobState.FatalError)
            {
                SetFinalState(ContentJobState.Completed);
            }
            else if(State == ContentJobState.Canceling)
            {
                SetFinalState(ContentJobState.Canceled);
            }
            
            // Observers are told the run is over before the keep-alive count taken at the start is
            // released.
            NotifyOnComplete();
            DecrementKeepAlive();
            return success;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void OnCompleted(IHPObservable<IEvent> observer)
        {
            // no-op
        }

        /// <summary>
        /// An error from a filter makes the job fatal, which also cancels the token, before the
        /// error is passed on. Errors from any other source are only passed on.
        /// </summary>
        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            if(observable is IContentJobFilter<IEvent>)
            {
                HandleFilterErrorCondition();
            }

            NotifyOnError(error);
        }

        /// <summary>
        /// Dispatches on the event type; other event types are ignored. The second argument is the
        /// reporting object, and for DeliveryJobEvent it is null unless that object is a delivery.
        /// </summary>
        public void OnNext(IEvent value, IHPObservable<IEvent> observer)
        {
            if(value is ContentJobFilterStateEvent)
            {
                OnHandleContentJobFilterStateEvent((ContentJobFilterStateEvent)value);
            }
            else if(value is ContentJobDeliveryStateEvent)
            {
                OnHandleContentJobDeliveryStateEvent((ContentJobDeliveryStateEvent)value);
            }
            else if(value is DeliveryJobEvent)
            {
                OnHandleDeliveryJobEvent((DeliveryJobEvent)value, observer as IContentJobDelivery<IEvent>);
            }
            else if(value is XMLStatusEvent)
            {
                OnHandleXmlStatusEvent((XMLStatusEvent)value);
            }
        }

        public long IncrementKeepAlive()
        {
            return _keepAlive.IncrementKeepAlive();
        }

        public long DecrementKeepAlive()
        {
            return _keepAlive.DecrementKeepAlive();
        }

        /// <summary>
        /// The logger receives the job's own events at once, but filter and delivery events only
        /// for objects observed later. To log those, call this before ProcessContentAsync builds
        /// the chain.
        /// </summary>
        public void StartJobLogger(IContentJobEventLogger logger)
        {
            Validator.ThrowIfNull(logger, "logger");
            Subscribe(logger);
            _eventLogger = logger;
        }

        /// <summary>
        /// Disposes the filters that implement IDisposable, every chain stream, the cancel source
        /// and the delivery. The two fields are then null, so commands that use the cancel source
        /// or the delivery can't run afterwards. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if(disposing)
                {
                    foreach(var filter in _jobFilters)
                    {
                        var disposableFilter = filter as IDisposable;
                        if(disposableFilter != null)
                        {
                            disposableFilter.Dispose();
                        }
                    }

                    ResetFilterStreams();

                    _cancelTokenSource.Dispose();
                    _cancelTokenSource = null;

                    _jobDelivery.TryDisposeObject();
                    _jobDelivery = null;
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Returns null when the factory registered for Stream is not an IStreamFactory. Each
        /// filter's output goes to its own file, named by folder, Uuid, filter index and the
        /// extension of the mime type.
        /// </summary>
        protected virtual Stream CreateInterFilterStream(int filterIndex, string mimeType)
        {
            var streamFactory = FactorySingleton.GetFactory(typeof(Stream)) as IStreamFactory;
            Stream filterStream = null;

            if(streamFactory != null)
            {
                filterStream = streamFactory.CreateOutputStream(
                    _jobConfig.ContentFolder +
                    JobConfiguration.Uuid +
                    "-" +
                    filterIndex +
                    FileExtensions.Dot(FileExtensionMimeTypeMapper.GetFileExtension(mimeType)),
                    false);
            }

            return filterStream;
        }

        /// <summary>
        /// The job hears every event from the object, and the logger also does if one is set.
        /// </summary>
        private void StartObservingObject(IHPObservable<IEvent> observable)
        {
            observable.Subscribe(this);
            if(_eventLogger != null)
            {
                observable.Subscribe(_eventLogger);
            }
        }

        /// <summary>
        /// Already Canceling or Canceled returns true and does nothing more. Deleting, Deleted,
        /// Completed and Shutdown return false. Otherwise the job raises Canceling, cancels the
        /// token and tells the delivery to cancel. The Canceled state is left for
        /// ProcessContentAsync to set if a run is in progress; if not, it is set final here.
        /// </summary>
        private bool Cancel()
        {
            bool returnValue = false;

            IncrementKeepAlive();
            if(State == ContentJobState.Canceled || State == ContentJobState.Canceling)
            {
                returnValue = true;
            }
            else if(State != ContentJobState.Deleting &&
                State != ContentJobState.Deleted &&
                State != ContentJobState.Completed &&
                State != ContentJobState.Shutdown)
            {
                NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Canceling));

                // attempt to cancel any pending operations
                _cancelTokenSource.Cancel();

				// stop any pending deliveries since they may be blug in and not allowing a cancel to complete
				JobDelivery.Execute(StateOperation.Cancel);

                // if we are processing, let the processing loop handle the cancel
                if(_jobProcessingState != JobProcessingState.ProcessingStarted)
                {
                    SetFinalState(ContentJobState.Canceled);

                    // if we are not processing, report the cancel right away
                    NotifyOnNext(new JobStateEvent(this, State));

                    // a job that never started ends here, so it reports its completion as
                    // ProcessContentAsync does for a run
                    if(_jobProcessingState == JobProcessingState.ProcessingNotStarted)
                    {
                        // A job that has already run once needs no second OnComplete, because
                        // ProcessContentAsync sent one at the end of its run.
                        NotifyOnComplete();
                    }
                }

                returnValue = true;
            }

            DecrementKeepAlive();
            return returnValue;
        }

        /// <summary>
        /// Pausing and Paused are raised whatever the delivery answers. If the delivery refuses the
        /// pause, State is still Paused, yet the call returns false.
        /// </summary>
        private bool Pause()
        {
            bool returnValue = false;
            // Pausing is refused while sending, after a fatal error and once the run is over; a
            // queued job that has not started is held until it is resumed.
            if(State != ContentJobState.Pausing &&
                State != ContentJobState.Paused &&
                State != ContentJobState.Completed &&
                State != ContentJobState.Sending &&
                !IsFatalErrorActive &&
                _jobProcessingState != JobProcessingState.ProcessingComplete)
            {
                NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Pausing));
                returnValue = JobDelivery.Execute(StateOperation.Pause);
                NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Paused));
            }

            return returnValue;
        }

        private bool Resume()
        {
            bool returnValue = false;
            // Any state other than Completed or Sending can resume, including states that were
            // never paused, as long as no fatal error is active.
            if(State != ContentJobState.Completed &&
                State != ContentJobState.Sending &&
                !IsFatalErrorActive)
            {
                NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Resuming));

                // What resume means depends on how far processing got: before a run the job goes
                // back to Pending for the manager to start, during a run delivery continues, and
                // after a run the job is restarted.
                if(_jobProcessingState == JobProcessingState.ProcessingNotStarted)
                {
                    // Pending is raised before the delivery is asked, and the job stays Pending
                    // even if the delivery refuses.
                    NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Pending));
                    returnValue = JobDelivery.Execute(StateOperation.Resume);
                }
                else if(_jobProcessingState == JobProcessingState.ProcessingStarted)
                {
                    NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Processing));
                    returnValue = JobDelivery.Execute(StateOperation.Resume);
                }
                else if(_jobProcessingState == JobProcessingState.ProcessingComplete)
                {
                    returnValue = RestartJob();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Shutdown is made final first, so later events and the end of a run cannot overwrite it.
        /// The filters and the delivery are then shut down and the token is canceled.
        /// </summary>
        private void Shutdown()
        {
            /* If we've canceled this job, the memory has already been cleaned up,
             * so we don't want to attempt to shutdown the job again, or else we'll crash on cleanup
             */
            if(State != ContentJobState.Canceled && State != ContentJobState.Canceling)
            {
                SetFinalState(ContentJobState.Shutdown);
                foreach(var filter in _jobFilters)
                {
                    filter.Execute(StateOperation.Shutdown);
                }

                if(JobDelivery != null)
                {
                    JobDelivery.Execute(StateOperation.Shutdown);
                }

                // attempt to cancel any pending operations 
                _cancelTokenSource.Cancel();
                NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Shutdown));
            }

            // Streams are disposed only when no run is active; during a run they stay in place.
            if(IsJobComplete)
            {
                ResetFilterStreams();
            }
        }

        /// <summary>
        /// Reacts to the delivery's current State, not to anything carried in the event. Nothing
        /// happens while the job is canceling, canceled or fatal, or when the reporter is not a
        /// delivery.
        /// </summary>
        private void OnHandleDeliveryJobEvent(DeliveryJobEvent deliveryJobEvent, IContentJobDelivery<IEvent> delivery)
        {
            if(State != ContentJobState.Canceling &&
                State != ContentJobState.Canceled &&
                deliveryJobEvent != null &&
                delivery != null &&
                State != ContentJobState.FatalError)
            {
                switch(delivery.State)
                {
                    case DeliveryState.SendComplete:
                    case DeliveryState.Ready:
                        {
                            break;
                        }

                    case DeliveryState.Error:
                        {
                            // Only the first error source is kept; the endpoint's status XML then
                            // replaces DeliveryStatusData.
                            UpdateErrorObjectSource(delivery);

                            // since we've seen an error, we need to report the delivery status as the main status
                            UpdateErrorDeliveryStatus(delivery);

                            NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Error));
                            break;
                        }

                    case DeliveryState.NeedsAssistance:
                        {
                            // since we've seen a NeedsAssistance status from the FW, we need to report the delivery status as the main status
                            NotifyOnNext(new JobStateEvent(this, State = ContentJobState.NeedsAssistance));
                            break;
                        }

                    case DeliveryState.Sending:
                        {
                            NotifyProgressEvent();
                            break;
                        }

                    case DeliveryState.Offline:
                        {
                            // since we've seen an Offline status from the FW, we need to report the delivery status as the main status
                            NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Offline));
                            break;
                        }

                    case DeliveryState.Aborted:
                        {
                            // Cancel runs on a pool thread rather than inside this delivery
                            // callback; Cancel itself calls back into the delivery.
                            Task.Run(() => Execute(StateOperation.Cancel));
                            break;
                        }
                }
            }
        }

        private void OnHandleXmlStatusEvent(XMLStatusEvent xmlStatusEvent)
        {
            if(xmlStatusEvent != null)
            {
                DeliveryStatusData = xmlStatusEvent.XML;
            }
        }

        /// <summary>
        /// Maps the event's delivery state to a job state. Pending serves as the "no change"
        /// marker, so Canceling, Shutdown, Aborted and unlisted states change nothing here.
        /// </summary>
        private void OnHandleContentJobDeliveryStateEvent(ContentJobDeliveryStateEvent dje)
        {
            bool transition = TransitionJobDeliveryState(dje);
            if(transition)
            {
                ContentJobState newState = ContentJobState.Pending;
                uint byteCount = 0;

                switch(dje.State)
                {
                    case DeliveryState.Resuming:
                        {
                            newState = ContentJobState.Resuming;
                            break;
                        }

                    case DeliveryState.Error:
                        {
                            UpdateErrorObjectSource(dje.Source);
                            newState = ContentJobState.Error;
                            break;
                        }

                    case DeliveryState.Canceled:
                        {
                            newState = ContentJobState.Canceled;
                            break;
                        }

                    case DeliveryState.NeedsAssistance:
                        {
                            newState = ContentJobState.NeedsAssistance;
                            break;
                        }

                    case DeliveryState.Sending:
                    case DeliveryState.SendComplete:
                    case DeliveryState.Completed:
                        {
                            // NotifyProgressEvent returns true whenever the last filter is known.
                            // In that case an event from the job's own delivery changes State only
                            // through the Sending event raised during progress reporting, and
                            // Completed from the delivery is not stored.
                            if(dje.TypedSource == _jobDelivery)
                            {
                                // short-circuit setting the state if reporting progress just canceled a state transition
                                if(NotifyProgressEvent())
                                {
                                    transition = false;
                                }
                            }

                            // update state for the job
                            newState = dje.State == DeliveryState.Sending ? ContentJobState.Sending : ContentJobState.Completed;
                            // The byte count comes with the event only for these states and
                            // Processing; all other states report zero.
                            byteCount = dje.ByteCount;
                            break;
                        }

                    case DeliveryState.Processing:
                        {
                            newState = ContentJobState.Processing;
                            byteCount = dje.ByteCount;
                            break;
                        }

                    case DeliveryState.Initializing:
                        {
                            newState = ContentJobState.Started;
                            break;
                        }
                }

                // check to see if the state needs to be updated
                if(transition && newState != ContentJobState.Pending)
                {
                    // if we get a cancel from the HPIM, cancel the job, which alerts all the filters too
                    if(newState == ContentJobState.Canceled)
                    {
                        // Unlike other states, Canceled goes through Execute even if State already
                        // matches, because Cancel returns true without acting when the job is
                        // already canceled.
                        Execute(StateOperation.Cancel);
                    }
                    else if(State != newState)
                    {
                        NotifyOnNext(new JobStateEvent(this, State = newState, byteCount));
                    }
                }
            }
        }
        /// <summary>
        /// Returns false while a fatal error is active or while the job is canceling or canceled.
        /// In Error, only events that end or move past the error pass; they clear the error source
        /// only when they come from the object that set it.
        /// </summary>
        private bool TransitionJobDeliveryState(ContentJobDeliveryStateEvent dje)
        {
            bool transitionState = !IsFatalErrorActive;

            // check to see if we're in an error or if we need to complete the job
            if(State == ContentJobState.Error && !IsFatalErrorActive)
            {
                switch(dje.State)
                {
                    // check to see if we should remove an error
                    case DeliveryState.Canceling:
                    case DeliveryState.Canceled:
                    case DeliveryState.Shutdown:
                    case DeliveryState.Resuming:
                    case DeliveryState.NeedsAssistance:
                    case DeliveryState.Aborted:
                        {
                            // Clearing does not change State by itself. A Resuming event then
                            // moves the job to Resuming, while Canceling, Shutdown and Aborted map
                            // to no change, so the job stays in Error.
                            ClearErrorObjectSource(dje.Source);
                            break;
                        }

                    // ignore all other updates
                    default:
                        {
                            transitionState = false;
                            break;
                        }
                }
            }
            else if(State == ContentJobState.Canceling || State == ContentJobState.Canceled)
            {
                transitionState = false;
            }

            return transitionState;
        }

        /// <summary>
        /// Any filter error is fatal: it sets FatalError and cancels the token, and no
        /// JobStateEvent is raised for it here. A filter's Canceled cancels the whole job, and
        /// Reading or Processing moves the job to Processing.
        /// </summary>
        private void OnHandleContentJobFilterStateEvent(ContentJobFilterStateEvent jse)
        {
            bool transition = TransitionFilterState(jse);
            if(transition)
            {
                ContentJobState newState = ContentJobState.Pending;
                switch(jse.State)
                {
                    case FilterState.Error:
                        {
                            UpdateErrorObjectSource(jse.Source);
                            HandleFilterErrorCondition();
                            break;
                        }

                    case FilterState.Canceled:
                        {
                            newState = ContentJobState.Canceled;
                            break;
                        }

                    case FilterState.Completed:
                    case FilterState.Writing:
                    case FilterState.WriteComplete:
                        {
                            // Only the last filter's output reaches delivery, so only its reports
                            // update FiltersComplete and progress. The same short-circuit as for
                            // delivery applies: when progress is reported, State is not changed
                            // here.
                            if(jse.TypedSource == _lastFilter)
                            {
                                FiltersComplete = jse.State == FilterState.Completed;

                                // short-circuit setting the state if reporting progress just canceled a state transition
                                if(NotifyProgressEvent())
                                {
                                    transition = false;
                                }
                            }

                            break;
                        }

                    case FilterState.Reading:
                    case FilterState.Processing:
                        {
                            newState = ContentJobState.Processing;
                            break;
                        }
                }

                // check to see if the state needs to be updated
                if(transition && newState != ContentJobState.Pending && State != newState)
                {
                    // if a filter cancels, cancel the job, which alerts the other filters too
                    if(newState == ContentJobState.Canceled)
                    {
                        Execute(StateOperation.Cancel);
                    }
                    else
                    {
                        // Unlike in the delivery handler, the check for a different state also
                        // covers Canceled, so a filter's cancel is ignored while State is already
                        // Canceled.
                        State = newState;
                        NotifyOnNext(new JobStateEvent(this, State, jse.ByteCount));
                    }
                }
            }
        }

        /// <summary>
        /// The same gate as for delivery, except that in Error only Canceled, Canceling and Aborted
        /// from a filter pass through.
        /// </summary>
        private bool TransitionFilterState(ContentJobFilterStateEvent jse)
        {
            bool transitionState = !IsFatalErrorActive;

            // check to see if we're in an error or if we need to complete the job
            if(State == ContentJobState.Error && !IsFatalErrorActive)
            {
                switch(jse.State)
                {
                    // check to see if we should remove an error
                    case FilterState.Canceled:
                    case FilterState.Canceling:
                    case FilterState.Aborted:
                        {
                            ClearErrorObjectSource(jse.Source);
                            break;
                        }

                    // ignore all other updates
                    default:
                        {
                            transitionState = false;
                            break;
                        }
                }
            }
            else if(State == ContentJobState.Canceling || State == ContentJobState.Canceled)
            {
                transitionState = false;
            }

            return transitionState;
        }

        /// <summary>
        /// Returns false only when there is no last filter. Example: the last filter has written
        /// 8192 bytes and the delivery has sent 4096, so Sending is raised unless State is already
        /// Sending, followed by a progress event for 8192 and 4096. Deliveries of another type
        /// count as having sent 0 bytes.
        /// </summary>
        private bool NotifyProgressEvent()
        {
            bool returnValue = false;
            if(_lastFilter != null)
            {
                Size = _lastFilter.TotalBytesWritten;

                var delivery = _jobDelivery as ContentJobDelivery;
                uint bytesSentOut = delivery != null ? delivery.TotalBytesSent : 0;

                // check to see if we're actually delivering this job, set state of job
                if(bytesSentOut > 0 && State != ContentJobState.Sending)
                {
                    NotifyOnNext(new JobStateEvent(this, State = ContentJobState.Sending));
                }

                // report update for progress
                NotifyOnNext(new JobProgressEvent(this, Size, bytesSentOut));
                returnValue = true;
            }

            return returnValue;
        }

        private void ClearErrorObjectSource(object source)
        {
            // Reference comparison: only the object that set the error can clear it.
            if(_errorObjectSource == source)
            {
                _errorObjectSource = null;
            }
        }

        private void UpdateErrorObjectSource(object source)
        {
            if(_errorObjectSource == null)
            {
                _errorObjectSource = source;
            }
        }

        private void UpdateErrorDeliveryStatus(IContentJobDelivery<IEvent> delivery)
        {
            if(delivery != null && delivery.EndPoint != null)
            {
                DeliveryStatusData = delivery.EndPoint.GetEndPointStatusXml();
            }
        }

        /// <summary>
        /// If the job is already final, the State write is dropped and the flag stays set, so the
        /// first final state wins until a new run or restart.
        /// </summary>
        private void SetFinalState(ContentJobState state)
        {
            State = state;

            // ignore all further state transitions for this job after completing
            _stateIsFinal = true;
        }

        private void HandleFilterErrorCondition()
        {
            // The check makes repeated filter errors set the flag and cancel the token only once
            // per fatal state.
            if(State != ContentJobState.FatalError)
            {
                State = ContentJobState.FatalError;
                IsFatalErrorActive = true;
                _cancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Allowed only when no fatal error is active and no run is in progress. It resets the
        /// flags, the phase and the status data, and gives the job a fresh cancel source. The chain
        /// streams are kept, so a restart after the filters completed reuses them. The job becomes
        /// Pending only if the delivery agrees; otherwise the state is unchanged but the reset has
        /// already happened.
        /// </summary>
        private bool RestartJob()
        {
            bool restart = false;

            if(!IsFatalErrorActive && IsJobComplete)
            {
                _stateIsFinal = false;

                ObjectExtension.DisposeObject(ref _cancelTokenSource);
                _cancelTokenSource = new CancelTokenSource();

                DeliveryStatusData = string.Empty;
                IsFatalErrorActive = false;

                _jobProcessingState = JobProcessingState.ProcessingNotStarted;

                restart = _jobDelivery.Execute(StateOperation.Restart);
                if(restart)
                {
                    State = ContentJobState.Pending;
                }
            }

            return restart;
        }

        /// <summary>
        /// Clearing the last filter, FiltersComplete and the delivery stream forces the next run to
        /// rebuild the chain. Every tracked stream is disposed, including the source stream.
        /// </summary>
        private void ResetFilterStreams()
        {
            _lastFilter = null;
            FiltersComplete = false;
            _deliveryStream = null;
            foreach(var disposableItem in _disposeStreamList)
            {
                disposableItem.Dispose();
            }

            _disposeStreamList.Clear();
        }
    }
}
