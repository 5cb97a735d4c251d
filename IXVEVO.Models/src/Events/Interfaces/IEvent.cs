/*
 * Base event contract carrying a single untyped Source object.
 */
namespace IXVEVO.Models.Events.Interfaces
{
    public interface IEvent
    {
        object Source { get; }
    }

}
