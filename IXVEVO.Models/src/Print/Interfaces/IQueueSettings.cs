/*
 * Holds a print queue and a Show method that returns a flag.
 */
using IXVEVO.Models.Print.Interfaces;

namespace IXVEVO.Models.Print.Interfaces
{
    public interface IQueueSettings<in TObject> where TObject : IPrintQueue
    {
        IPrintQueue Queue { get; }

        bool Show();
    }
}
