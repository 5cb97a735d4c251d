using System;
using Microsoft.Practices.Prism.Commands;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Commands
{
    /// <summary>
    /// A command whose parameter is any object (the view's window or password box).
    /// </summary>
    public class LiteDelegateCommand : DelegateCommand<object>
    {
        public LiteDelegateCommand(Action<object> executeMethod, Func<object, bool> canExecuteMethod = null)
            : base(executeMethod, canExecuteMethod)
        {
        }
    }
}
