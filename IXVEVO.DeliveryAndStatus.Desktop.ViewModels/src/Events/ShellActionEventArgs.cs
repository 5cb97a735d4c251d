namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    using System;

    /// <summary>Class defining the event arguments used by the shell view model.</summary>
    public class ShellActionEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the ShellActionEventArgs class.</summary>
        /// <param name="shellActionKind">Shell action code.</param>
        public ShellActionEventArgs(ShellActionKind shellActionKind)
        {
            ActionKind = shellActionKind;
        }

        /// <summary>Gets shell action code property.</summary>
        public ShellActionKind ActionKind { get; private set; }
    }
}
