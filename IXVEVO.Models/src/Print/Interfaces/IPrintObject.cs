using System;

namespace IXVEVO.Models.Print.Interfaces
{
    // Not everything is a queue, Alerts can indicate queues or physical ...
    // Eg Alert PhysicalDrop
    public interface IPrintObject
    {
        // Queue name, or physical device name..
        String Name { get; }
    }
}
