using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Event type for JobState event. ContentJob uses this to notify state 
    /// changes and deliveryJobs to follow.
    /// </summary>
    public class JobStateEvent : StateStatusEventBase<IContentJob<IEvent>, ContentJobState>
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="source">The job raising the event</param>
        /// <param name="state">The job state</param>
        /// <param name="bytes">The number of bytes associated with this event</param>
        public JobStateEvent(IContentJob<IEvent> source, ContentJobState state, uint bytes = 0)
            : base(source, state, bytes)
        { }
    }
}
