using IXVEVO.Models.Core;

namespace IXVEVO.Models.Events
{
    /// <summary>
    /// Generic class that is extended the generic event class to include a state (of type TState) element.
    /// Class is intended to be sub-classed.
    /// </summary>
    public class StateEventBase<TSource, TState> : EventBase<TSource>
        where TSource : class
        where TState : struct
    {
        /// <summary>
        /// Public state event constructor, subclass param source
        /// must be of type TSource.
        /// </summary>
        /// <param name="source">Event source</param>
        /// <param name="state">Subclass generic enum containing the valid states</param>
        public StateEventBase(TSource source, TState state)
            : base(source)
        {
            // TState is only constrained to struct, so this runtime check is what limits it to
            // enum types.
            Validator.ThrowIfNotEnum(state);
            State = state;
        }

        /// <summary>
        /// Accessor for the state
        /// </summary>
        public TState State { get; private set; }
    }
}
