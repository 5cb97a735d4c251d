using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Filter state event; the passthrough filter reports each chunk size while processing and the
    /// total written when it finishes.
    /// </summary>
    public class ContentJobFilterStateEvent : StateStatusEventBase<IContentJobFilter<IEvent>, FilterState>
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="source">The filter raising the event</param>
        /// <param name="state">The filter state</param>
        /// <param name="bytes">The number of bytes associated with this event</param>
        public ContentJobFilterStateEvent(IContentJobFilter<IEvent> source, FilterState state, uint bytes = 0)
            : base(source, state, bytes)
        { }
    }
}
