using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Commands;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces
{
    /// <summary>
    /// Data context of a user prompt view.
    /// </summary>
    public interface IUserPromptDataContext
    {
        /// <summary>
        /// True while an async OK or cancel is running; used to block repeated clicks.
        /// </summary>
        bool ValidatingInput { get; }

        string UserPromptText { get; }

        /// <summary>
        /// Set to Error when the passphrase has the wrong length.
        /// </summary>
        UserPromptStatus Status { get; }

        LiteDelegateCommand CancelCommand { get; }

        LiteDelegateCommand OkCommand { get; }
    }
}
