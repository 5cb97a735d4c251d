using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Services
{
    /// <summary>
    /// Runs view actions on the UI thread: InvokeViewAction waits for the action to finish.
    /// </summary>
    [Export(typeof(IDispatcherFacade))]
    public class DispatcherFacade : IDispatcherFacade
    {
        /// <summary>
        /// Read once at construction, so an instance can be made only after the WPF application
        /// exists.
        /// </summary>
        private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

        public void InvokeViewAction(Action func)
        {
            // On the UI thread the action runs inline. Elsewhere, Invoke blocks until the action
            // has run.
            if (_dispatcher.CheckAccess())
            {
                func();
            }
            else
            {
                _dispatcher.Invoke(func);
            }
        }

        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action func)
        {
            return _dispatcher.BeginInvoke(priority, func);
        }
    }
}
