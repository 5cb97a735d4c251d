using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Package state event; it carries a state and no byte count.
    /// </summary>
    public class ContentJobPackageStateEvent : StateEventBase<IContentJobPackage<IEvent>, ContentJobPackageState>
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="source">The package raising the event</param>
        /// <param name="state">The package state</param>
        public ContentJobPackageStateEvent(IContentJobPackage<IEvent> source, ContentJobPackageState state)
            : base(source, state)
        { }
    }
}
