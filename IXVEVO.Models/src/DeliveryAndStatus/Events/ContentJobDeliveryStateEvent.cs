using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.Events;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Delivery state event; bytes defaults to 0 for state changes that carry no data.
    /// </summary>
    public class ContentJobDeliveryStateEvent : StateStatusEventBase<IContentJobDelivery<IEvent>, DeliveryState>
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="source">The delivery raising the event</param>
        /// <param name="state">The delivery state</param>
        /// <param name="bytes">The number of bytes associated with this event</param>
        public ContentJobDeliveryStateEvent(IContentJobDelivery<IEvent> source, DeliveryState state, uint bytes = 0)
            : base(source, state, bytes)
        { }
    }
}
