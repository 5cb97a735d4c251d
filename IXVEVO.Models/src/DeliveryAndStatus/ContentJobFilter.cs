using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe;
using IXVEVO.Models.Streams.Interfaces;
using System;
using System.Threading.Tasks;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// An object that reads content data, processes it in some manner, and outputs
    /// the result to a write-capable object.
    /// </summary>
    public abstract class ContentJobFilter : Observable<IEvent>, 
                                             IContentJobFilter<IEvent>
    {
        /// <summary>
        /// 20480 bytes (20 KiB) per read unless a subclass passes another size. The same buffer is
        /// reused for every chunk.
        /// </summary>
        protected const Int32 DEFAULT_BUFFER_SIZE = 20480;

        protected Byte[] Buffer;
        protected IJobConfiguration JobConfig;

        protected ContentJobFilter(IJobConfiguration jobConfig, 
                                   Int32 bufferSize = DEFAULT_BUFFER_SIZE) : base()
        {
            Created = DateTime.Now;
            JobConfig = jobConfig;
            State = FilterState.Initializing;
            // Dereferences the configuration, so a null jobConfig fails here with a
            // NullReferenceException.
            MimeType = JobConfig.MimeType;
            Buffer = new Byte[bufferSize];
        }

        /// <summary>
        /// Initiates processing of content data.
        /// </summary>
        /// <param name="read">The readable stream to retrieve source data from.</param>
        /// <param name="write">The writable stream to store result data in.</param>
        /// <returns>"True" if the process succeeded. Otherwise, "false".</returns>
        public virtual async Task<Boolean> StartAsync(IDataReadStream read,
                                                      IDataWriteStream write,
                                                      ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(read, "read");
            Validator.ThrowIfNull(write, "write");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            Started = DateTime.Now;
            Boolean success = true;
            State = FilterState.Starting;
            NotifyOnNext(new ContentJobFilterStateEvent(this, State));

            // Each pass reads one chunk and hands it to ProcessDataAsync. The loop stops when a
            // pass fails, the source reports it is done, or a cancel is accepted.
            while (success && !ReadDone && !WasCancelled(cancelToken))
            {
                // Cleared before each pass so that an exception or a cancel during the read leaves
                // success false.
                success = false;

                try
                {
                    State = FilterState.Reading;

                    NotifyOnNext(new ContentJobFilterStateEvent(this, 
                                                                State, 
                                                                (UInt32)Buffer.Length));

                    Int32 bytesRead = await read.ReadAsync(Buffer, 0, Buffer.Length, cancelToken);

                    // A cancel arriving during the read drops the chunk just read without counting
                    // or processing it.
                    if (!WasCancelled(cancelToken))
                    {
                        // Already overwritten with Reading at the top of the loop, so this branch
                        // does not fire as the code stands.
                        if (State == FilterState.Starting)
                        {
                            State = FilterState.Started;
                        }

                        // A UInt32 counter, so a total past about 4 GiB wraps around to zero.
                        TotalBytesRead += (UInt32)bytesRead;

                        // The last chunk is still processed below; ReadDone only prevents another
                        // read.
                        if (read.ReadDone)
                        {
                            ReadDone = true;
                            State = FilterState.Read;

                            NotifyOnNext(new ContentJobFilterStateEvent(this, 
                                                                        State, 
                                                                        TotalBytesRead));
                        }

                        State = FilterState.Processing;

                        NotifyOnNext(new ContentJobFilterStateEvent(this, 
                                                                    State, 
                                                                    (UInt32)bytesRead));

                        success = await ProcessDataAsync(write, 
                                                         Buffer, 
                                                         bytesRead, 
                                                         cancelToken);

                        // Completion needs both sides: the source exhausted, and the subclass
                        // reporting every write finished.
                        if (ReadDone && WriteDone)
                        {
                            State = FilterState.Completed;
                            NotifyOnNext(new ContentJobFilterStateEvent(this, State));
                        }
                        else if (!success && !cancelToken.IsCancellationRequested)
                        {
                            // A failure while not cancelled becomes an exception, so the catch
                            // below reports Failed and passes the error to observers.
                            throw new InvalidOperationException("Error processing job data.");
                        }
                    }
                }
                catch (Exception e)
                {
                    State = FilterState.Failed;
                    NotifyOnNext(new ContentJobFilterStateEvent(this, State));
                    NotifyOnError(e);
                    break;
                }
            }

            // Observers receive a completion notice on every exit, whether the run succeeded,
            // failed or was cancelled.
            Completed = DateTime.Now;
            NotifyOnComplete();

            // A run that read zero bytes reports false even if every other flag is set.
            return (success && ReadDone && WriteDone && TotalBytesRead > 0);
        }

        /// <summary>
        /// Perform a state operation such as cancel.
        /// </summary>
        /// <param name="operation">The operation to perform.</param>
        /// <returns>"True" if the operation succeeded. Otherwise, "false".</returns>
        public virtual Boolean Execute(StateOperation operation)
        {
            Boolean sent = false;

            switch (operation)
            {
                case StateOperation.Cancel:
                    // Observers see Canceling before the state changes, then Canceled in the event
                    // that follows.
                    NotifyOnNext(new ContentJobFilterStateEvent(this, FilterState.Canceling));
                    State = FilterState.Canceled;
                    sent = true;
                    break;
            }

            if (sent)
            {
                NotifyOnNext(new ContentJobFilterStateEvent(this, State));
            }

            return sent;
        }

        /// <summary>
        /// Current processing state of the filter.
        /// </summary>
        public FilterState State { get; protected set; }

        /// <summary>
        /// Time when the filter object instance was created.
        /// </summary>
        public DateTime Created { get; protected set; }

        /// <summary>
        /// Time when the filter object instance was told to start processing.
        /// </summary>
        public DateTime Started { get; protected set; }

        /// <summary>
        /// Time when the filter object instance finished processing.
        /// </summary>
        public DateTime Completed { get; protected set; }

        /// <summary>
        /// Content MIME type associated with the job configuration file.
        /// </summary>
        public String MimeType { get; protected set; }

        /// <summary>
        /// True if all read data was already read, or no longer needed. Otherwise, false.
        /// </summary>
        public Boolean ReadDone { get; protected set; }

        /// <summary>
        /// True if all processed data has been written. Otherwise, false.
        /// </summary>
        public Boolean WriteDone { get; protected set; }

        /// <summary>
        /// Total bytes read for the current job from the read stream.
        /// </summary>
        public UInt32 TotalBytesRead { get; protected set; }

        /// <summary>
        /// Total bytes written for the current job to the write stream.
        /// </summary>
        public UInt32 TotalBytesWritten { get; protected set; }

        /// <summary>
        /// Inspect the operation on whether the async operation was cancelled.
        /// </summary>
        /// <returns>True if operation was cancelled. Otherwise, false.</returns>
        protected Boolean WasCancelled(ICancelToken cancelToken)
        {
            Boolean cancelled = cancelToken.IsCancellationRequested;

            if (cancelled)
            {
                // Execute runs, and the Cancel events go out, only when CanCancelJob accepts the
                // cancel.
                cancelled = CanCancelJob() &&
                            Execute(StateOperation.Cancel);
            }

            return cancelled;
        }

        /// <summary>
        /// Inspect the cancel status of filter processing.
        /// </summary>
        /// <returns>True if the job can be cancelled. Otherwise, false.</returns>
        protected virtual Boolean CanCancelJob()
        {
            // Once all output is written, or the filter has completed, a cancel request is no
            // longer accepted and the loop keeps its normal outcome.
            Boolean canCancelJob = !WriteDone;
            
            if (State == FilterState.Completed)
            {
                canCancelJob = false;
            }

            return canCancelJob;
        }

        /// <summary>
        /// Process the content data.
        /// </summary>
        /// <param name="write">The writable stream to store result data in.</param>
        /// <param name="buffer">Input source data buffer.</param>
        /// <param name="count">Size of the input data.</param>
        /// <returns>"True" if the process succeeded. Otherwise, "false".</returns>
        protected abstract Task<Boolean> ProcessDataAsync(IDataWriteStream write,
                                                          Byte[] buffer,
                                                          Int32 count,
                                                          ICancelToken cancelToken);
    }
}
