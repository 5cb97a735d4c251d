using System.Collections.ObjectModel;

namespace IXVEVO.Models.Print.Interfaces
{
    /// <summary>
    /// Returns the queues that match the given filter.
    /// </summary>
    public interface ILocalPrintServer
    {
        /// <summary>
        /// Retrieves a collection of queues based on filter criterium
        /// </summary>
        /// <returns>Returns a collection of queues based on filter criterium</returns>
        Collection<IPrintQueue> GetPrintQueues(Core.Interfaces.IQueryFilter<IPrintQueue> query);
    }
}
