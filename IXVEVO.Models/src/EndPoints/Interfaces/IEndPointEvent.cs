/*
 * An event that also carries the end point it concerns.
 */
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.EndPoints.Interfaces
{
    public interface IEndPointEvent : IEvent
    {
        IEndPoint<IEvent> EndPoint { get; }
    }
}
