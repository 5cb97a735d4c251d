namespace IXVEVO.Models.EndPoints.Events
{
    using IXVEVO.Models.EndPoints.Interfaces;
    using IXVEVO.Models.Events;

    /// <summary>
    /// EndPointStateEvent
    /// </summary>
    /// <seealso cref="IXVEVO.Models.Events.StateEventBase{IXVEVO.Models.EndPoints.Interfaces.IEndPoint, IXVEVO.Models.EndPoints.Interfaces.EndPointState}" />
    public class EndPointStateEvent : StateEventBase<IEndPoint<IXVEVO.Models.Events.Interfaces.IEvent>, EndPointState>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointStateEvent" /> class.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        /// <param name="state">The state.</param>
        public EndPointStateEvent(IEndPoint<IXVEVO.Models.Events.Interfaces.IEvent> endPoint, EndPointState state)
            : base (endPoint, state)
        { }
    }
}
