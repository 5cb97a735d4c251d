using System.Diagnostics.CodeAnalysis;

using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Manager events carry a state and no byte count, and they do not derive from EventBase.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "mgr", Justification = "Interface constraint")]
    public class ContentJobManagerEvent : IEvent
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="manager">The job manager raising the event</param>
        /// <param name="state">The job manager state</param>
        public ContentJobManagerEvent(IContentJobManager<IEvent> manager, JobManagerState state)
        {
            // Only the manager is null-checked; the state is stored as given.
            Validator.ThrowIfNull(manager, "manager");
            Source = manager;
            State = state;
        }

        /// <summary>
        /// Accessor for the event source
        /// </summary>
        public object Source { get; protected set; }

        /// <summary>
        /// Accessor for the job manager state
        /// </summary>
        public JobManagerState State { get; protected set; }
    }
}
