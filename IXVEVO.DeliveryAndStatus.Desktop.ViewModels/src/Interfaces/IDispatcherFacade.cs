using System;
using System.Windows.Threading;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    /// <summary>
    /// Gives access to the UI thread dispatcher.
    /// </summary>
    public interface IDispatcherFacade
    {
        /// <summary>
        /// Invokes a function on the UI thread.
        /// </summary>
        /// <param name="func">The function to invoke.</param>
        void InvokeViewAction(Action func);

        /// <summary>
        /// Invokes a function on the UI thread, with priority asynchronously.
        /// </summary>
        /// <param name="priority">The priority with which to invoke the function.</param>
        /// <param name="func">The function to invoke.</param>
        DispatcherOperation BeginInvoke(DispatcherPriority priority, Action func);
    }
}
