/*
 * Holds the shared state of an ok/cancel prompt: input text, a validating flag and a result
 * status, each raising change notification through SetProperty. Changes to the text or the flag
 * also make OkCommand re-query whether it can run, so OkCommand must be assigned before either
 * setter changes a value.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Commands;
using Microsoft.Practices.Prism.Mvvm;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// base viewModel that provides ok/cancel support and validation feedback
    /// </summary>
    public abstract class UserPromptDataContext : BindableBase, IUserPromptDataContext, INotifyPropertyChanged
    {
        #region Constructor
        protected UserPromptDataContext()
        {
            // default(bool) is false, so a new prompt starts out not validating.
            _validatingInput = default(bool);
            // Status stays Unknown until a command or event sets an outcome.
            _status = UserPromptStatus.Unknown;
        }
        #endregion
        #region Members
        // true when user input is validating should not send responses when true
        private bool _validatingInput;
        private string _userPromptText;
        private UserPromptStatus _status;
        #endregion
        #region Properties
        public bool ValidatingInput
        {
            get { return _validatingInput; }

            protected set
            {
                // SetProperty returns true only when the value changed, so setting the same value
                // neither notifies nor re-queries the command.
                if (SetProperty(ref _validatingInput, value))
                    OkCommand.RaiseCanExecuteChanged();
            }
        }

        public string UserPromptText
        {
            get { return _userPromptText; }
            set
            {
                if (SetProperty(ref _userPromptText, value))
                    OkCommand.RaiseCanExecuteChanged();
            }
        }

        public UserPromptStatus Status
        {
            get { return _status; }
            // Only the prompt and its subclasses decide the outcome; bound views can only read it.
            protected set { SetProperty(ref _status, value); }
        }

        #endregion
        #region Commanding
        /// <summary>
        /// Both commands have protected setters so a derived class creates them, as the subclass
        /// constructor does.
        /// </summary>
        public LiteDelegateCommand CancelCommand { get; protected set; }
        public LiteDelegateCommand OkCommand { get; protected set; }
        #endregion
    }
}
