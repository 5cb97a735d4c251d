namespace IXVEVO.Models.Events
{
    /// <summary>
    /// Generic class that extends the StateEventBaseClass to include a status element.
    /// Class is intended to be sub-classed.
    /// </summary>
    public class StateStatusEventBase<TSource, TState> : StateEventBase<TSource, TState>
        where TSource : class
        where TState : struct
    {
        /// <summary>
        /// Public StataStatus Event Constructor
        /// </summary>
        /// <param name="source">The event source</param>
        /// <param name="state">The event state</param>
        /// <param name="bytes">The number of bytes associated with this event status</param>
        public StateStatusEventBase(TSource source, TState state, uint bytes)
            : base(source, state)
        {
            // The byte count is unsigned, so it cannot be negative; callers cast int counts to
            // uint.
            ByteCount = bytes;
        }

        /// <summary>
        /// The number of bytes associated with this event
        /// </summary>
        public uint ByteCount { get; private set; }
    }
}
