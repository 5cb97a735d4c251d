using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;

namespace IXVEVO.Models.Core.Interfaces
{
    /// <summary>
    /// Observes a job and the objects it processes with, to log their events.
    /// </summary>
    public interface IContentJobEventLogger : IHPObserver<IEvent>
    {
    }
}
