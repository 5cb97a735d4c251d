using System.Diagnostics.CodeAnalysis;

using IXVEVO.Models.Core;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Event indicating job progress
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "job", Justification = "Interface constraint")]
    public class JobProgressEvent : IEvent
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="job">The job whose progress is reported</param>
        /// <param name="bytesToDeliver">Number of bytes to deliver</param>
        /// <param name="bytesDelivered">Number of bytes delivered so far</param>
        public JobProgressEvent(ContentJob job, uint bytesToDeliver = 0, uint bytesDelivered = 0)
        {
            // The job must be non-null because its SourceSize and FiltersComplete are read here.
            Validator.ThrowIfNull(job, "job");

            Source = job;
            Job = job;
            BytesInSource = job.SourceSize;
            BytesToDeliver = bytesToDeliver;
            TotalBytesDelivered = bytesDelivered;
            BytesToDeliverIsKnown = job.FiltersComplete;

            // A zero target would make the division meaningless, so progress stays at 0 until the
            // bytes to deliver are known to be non-zero.
            if (BytesToDeliver > 0)
            {
                // The ratio is computed in double; dividing two uints directly would truncate to 0
                // or 1.
                PercentComplete = TotalBytesDelivered;
                PercentComplete /= BytesToDeliver;

                // While filters are still running, the target is only provisional. A small term is
                // added that depends on the source size, and the result is capped at 90% so the
                // job never reports done early. Example: 500 delivered of 1000, with a source of
                // 2000, gives 0.5 + 500/100000 = 0.505, which is 50.5%.
                if (!BytesToDeliverIsKnown && BytesInSource > 0)
                {
                    PercentComplete += TotalBytesDelivered / (BytesInSource * 50.0);
                    if (PercentComplete > 0.9)
                    {
                        PercentComplete = 0.9;
                    }
                }

                // The ratio is scaled from 0..1 to a percentage. Once the target is known it is
                // not capped, so it can exceed 100 if more bytes are delivered than expected.
                PercentComplete *= 100.0;
            }
            else
            {
                PercentComplete = 0;
            }
        }

        /// <summary>
        /// Event source accessor
        /// </summary>
        public object Source { get; protected set; }

        /// <summary>
        /// Job accessor
        /// </summary>
        public ContentJob Job { get; protected set; }

        /// <summary>
        /// Job percent completion accessor
        /// </summary>
        public double PercentComplete { get; protected set; }

        /// <summary>
        /// Source content byte count accessor
        /// </summary>
        public uint BytesInSource { get; protected set; }

        /// <summary>
        /// Bytes left to deliver accessor
        /// </summary>
        public uint BytesToDeliver { get; protected set; }

        /// <summary>
        /// Total bytes delivered accessor
        /// </summary>
        public uint TotalBytesDelivered { get; protected set; }

        /// <summary>
        /// Accessor to indicate of the bytes to deliver is known
        /// </summary>
        public bool BytesToDeliverIsKnown { get; protected set; }
    }
}
