using System.Diagnostics.CodeAnalysis;

using IXVEVO.Models.Core;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Delivery job event class
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "source", Justification = "Interface constraint")]
    public class DeliveryJobEvent : IEvent
    {
        /// <summary>
        /// Public contructor
        /// </summary>
        /// <param name="source">The event source</param>
        /// <param name="endPoint">The delivery end-point</param>
        public DeliveryJobEvent(object source, IEndPoint<IEvent> endPoint)
        {
            // Both the source and the end-point are required; the source may be any object, not
            // only a job.
            Validator.ThrowIfNull(source, "source");
            Validator.ThrowIfNull(endPoint, "endPoint");

            Source = source;
            DeliveryEndPoint = endPoint;
        }

        /// <summary>
        /// Source accessor
        /// </summary>
        public object Source { get; private set; }

        /// <summary>
        /// Delivery end-point accessor
        /// </summary>
        public IEndPoint<IEvent> DeliveryEndPoint { get; private set; }
    }
}
