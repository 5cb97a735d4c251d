using IXVEVO.Models.Core;
using IXVEVO.Models.Events.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Models.Events
{
    /// <summary>
    /// Generic event class intended to be subclassed.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "source", Justification = "Interface constraint")]
    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Polymorphic implementation.")]
    public class EventBase<T> : IEvent
        where T : class
    {
        /// <summary>
        /// Public class constructor
        /// </summary>
        /// <param name="source">maker of the event, this is a reference type</param>
        public EventBase(T source)
        {
            // The source is stored as object so that IEvent.Source can be returned; TypedSource
            // casts it back.
            Validator.ThrowIfNull(source, "source");
            Source = source;
        }

        /// <summary>
        /// Accessor for private class Source member
        /// </summary>
        public object Source { get; private set; }

        /// <summary>
        /// Generic case Source{T}
        /// </summary>
        public T TypedSource
        {
            // Source is only set from a T in the constructor, so this cast never yields null for
            // an event built here.
            get { return Source as T; }
        }
    }
}
