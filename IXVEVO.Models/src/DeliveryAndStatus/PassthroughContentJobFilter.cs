using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Streams.Interfaces;

using System;
using System.Threading.Tasks;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Filter that forwards input bytes to the downstream stream unchanged, reading in 20480-byte
    /// chunks through the base class.
    /// </summary>
    public class PassthroughContentJobFilter : ContentJobFilter
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="jobConfig">The job configuration</param>
        /// <param name="mimeType">The MIME type of the content</param>
        public PassthroughContentJobFilter(IJobConfiguration jobConfig, string mimeType) : base(jobConfig, 20480)
        {
            Validator.ThrowIfNullOrEmpty(mimeType, "mimeType");
            MimeType = mimeType;
        }

        /// <summary>
        /// Process data method. Move bytes untouched to the downstream job.
        /// </summary>
        /// <param name="write">The downstream write stream</param>
        /// <param name="buffer">The data to write</param>
        /// <param name="count">The number of bytes in the buffer</param>
        /// <param name="cancelToken">ICancelToken with which to signal asynchronous cancellation.</param>
        /// <returns>True to keep processing, false otherwise</returns>
        protected override async Task<bool> ProcessDataAsync(IDataWriteStream write, byte[] buffer, int count, ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(write, "write");

            bool keepGoing = false;
            try
            {
                // A ProcessingData event carrying this chunk's size is raised before each write.
                State = FilterState.ProcessingData;
                NotifyOnNext(new ContentJobFilterStateEvent(this, State, (uint)count));

                await write.WriteAsync(buffer, count, cancelToken);
                // The total is only increased after the write has completed, so a failed write is
                // not counted.
                TotalBytesWritten += (uint)count;
                keepGoing = !(WasCancelled(cancelToken));                
                // Once the base has read the last chunk, the downstream stream is closed and
                // Finished is reported with the total byte count.
                if (ReadDone)
                {
                    write.WriteDone();
                    WriteDone = true;
                    State = FilterState.Finished;
                    NotifyOnNext(new ContentJobFilterStateEvent(this, State, TotalBytesWritten));
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to observers instead of being thrown; keepGoing stays false,
                // so processing stops.
                NotifyOnError(ex);
            }
            return keepGoing;
        }        
    }
}
