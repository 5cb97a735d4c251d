using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.EndPoints.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// This is the view model class for the Display UserPrompt View
    /// </summary>
    public class IppsLoginViewModel : UserPromptViewModelBase
    {
        /// <summary>
        /// Member the IIPPSAuthenticate interface used to authenticate
        /// </summary>
        private readonly IIPPSAuththenticate _ippsAuthenticate;

        /// <summary>
        /// Private member for the remember me flag
        /// </summary>
        private bool _rememberMe;

        /// <summary>
        /// Private bool to hold if we should show not trusted
        /// </summary>
        private bool _showNotTrusted;

        /// <summary>
        /// Private member for Device Name
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Private _resources to be used in the ViewModel.
        /// </summary>
        private readonly IViewModelResources _resources;

        /// <summary>
        /// Initializes a new instance of the IppsLoginViewModel class
        /// </summary>
        /// <param name="ippsAuth">The IIPPSAuthenticate interface to authenticate ipps logins with.</param>
        /// <param name="resources">Application resources object containing strings from the resources files.</param>
        private IppsLoginViewModel(IIPPSAuththenticate ippsAuth, IViewModelResources resources)
        {
            //
            // Validate the parameters
            //
            Validator.ThrowIfNull(ippsAuth, "ippsAuth");
            // Create checks the same arguments before calling here, so these checks only matter if
            // another private caller is added later.
            Validator.ThrowIfNull(resources, "resources");

            //
            // Set the private members
            //
            _ippsAuthenticate = ippsAuth;
            // Remember me is on by default, and GetDeviceInformation can later replace it with the
            // stored choice.
            _rememberMe = true;
            ValidatingInput = false;
            _resources = resources;
            TrustCommand = new DelegateCommand<object>(OnTrustCommand);

            //
            // Set initially to whether we can find out whether the connection us trusted.
            // DO NOT alert the user of trust failure at this point in case the user is planning to use
            // the trust command because we don't want multiple alerts from a failed trust command.
            //
            _showNotTrusted = !ippsAuth.IsIppsConnectionTrusted(false);
        }

        /// <summary>
        /// Protected constructor for mocking
        /// </summary>
        protected IppsLoginViewModel()
        {
        }

        /// <summary>
        /// Gets or sets remember me flag.
        /// </summary>
        public bool RememberMe
        {
            // The getter is private, so the binding can only write this value; HandleLogin reads
            // it through the private getter.
            private get { return _rememberMe; }
            set { SetProperty(ref _rememberMe, value); }
        }

        /// <summary>
        /// Gets th command to call when the user clicks to trust.
        /// </summary>
        public ICommand TrustCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public String DeviceName
        {
            get { return _deviceName; }
            protected set { SetProperty(ref _deviceName, value); }
        }

        /// <summary>
        /// Gets or sets whether to display the trust message.
        /// </summary>
        public bool ShowNotTrusted
        {
            get { return _showNotTrusted; }
            protected set { SetProperty(ref _showNotTrusted, value); }
        }

        /// <summary>
        /// Retrieves the device information for displaying in the login dialog box.
        /// </summary>
        /// <returns>An IppDeviceInformation object containing the device information or null on error.</returns>
        public IppsDeviceInformation GetDeviceInformation()
        {
            // When the mocking constructor was used, _ippsAuthenticate is null and this returns
            // null without changing any property.
            IppsDeviceInformation info = _ippsAuthenticate == null ? null : _ippsAuthenticate.GetIppsDeviceInformation();
            if (info != null)
            {
                this.DeviceName = info.DeviceName;
                // The user name stored with the device fills the prompt text, which also makes the
                // OK command able to run.
                this.UserPromptText = info.Username;
                this.RememberMe = info.RememberMe;
            }
            return info;
        }

        /// <summary>
        /// Creates an instalnce of an IppsLoginViewModel object, initializing the view model with any given paramters
        /// </summary>
        /// <param name="ippsAuth">IPPS Authentication interface to authenticate user name and password</param>
        /// <param name="resources">Application resources object containing strings from the resources files.</param>
        /// <returns>an IppsLoginViewModel object.</returns>
        public static IppsLoginViewModel Create(IIPPSAuththenticate ippsAuth, IViewModelResources resources)
        {
            //
            // Validate parameters
            //
            Validator.ThrowIfNull(ippsAuth, "ippsAuth");
            Validator.ThrowIfNull(resources, "resources");

            //
            // return the new instance of the object
            //
            return new IppsLoginViewModel(ippsAuth, resources);
        }

        /// <summary>
        /// Invoked when the user prompt cancel button is clicked.
        /// </summary>
        /// <param name="o">A parameter that is the service requested that may be null.</param>
        protected async override void OnCancelCommand(object o)
        {
            // CancelLogin always returns true, so the dialog always closes after the cancel
            // request is sent.
            if (await CancelLogin())
            {
                base.OnCancelCommand(o);
            }
        }

        /// <summary>
        /// Invoked when the user prompt OK button is clicked.
        /// </summary>
        /// <param name="o">A parameter that is the service requested that may be null.</param>
        protected async override void OnOkCommand(object o)
        {
            // The command parameter must be the PasswordBox, because its Password is read directly
            // rather than bound.
            PasswordBox passwordBox = o.SafeCast<PasswordBox>();
            // The window is looked up before the await, while the PasswordBox is still attached to
            // it.
            Window window = Window.GetWindow(passwordBox);
            if (await HandleLogin(passwordBox.Password))
            {
                base.OnOkCommand(window);
            }
        }

        /// <summary>
        /// Return a value indicating whether the action can execute.
        /// </summary>
        /// <param name="o">A parameter that is the service requested that may be null.</param>
        /// <returns>True if we can execute the service, false otherwise.</returns>
        protected override bool CanExecuteOkCommand(object o)
        {
            // An empty user name keeps OK disabled, in addition to any rule in the base class.
            return !String.IsNullOrEmpty(this.UserPromptText) && base.CanExecuteOkCommand(o);
        }

        /// <summary>
        /// Invoked when the trust command is clicked.
        /// </summary>
        /// <param name="o">A parameter that is the service requested that may be null.</param>
        private void OnTrustCommand(object o)
        {
            // The warning is hidden while the trust attempt runs, so it reappears only from the
            // result set below.
            ShowNotTrusted = false;
            ValidatingInput = true;
            Window window = o.SafeCast<Window>();
            // The window style is saved so it can be put back once the attempt finishes, whatever
            // the result.
            WindowStyle old = window.WindowStyle;
            window.WindowStyle = WindowStyle.None;
            window.IsEnabled = false;
            // This runs on the UI thread, and the window stays disabled until the call returns.
            if (_ippsAuthenticate.TrustIppsConnection())
            {
                // Passing true here lets the check itself alert the user, unlike the silent check
                // made in the constructor.
                ShowNotTrusted = !_ippsAuthenticate.IsIppsConnectionTrusted(true);
            }
            else
            {
                // A failed trust call always shows the warning, without checking the trust again.
                ShowNotTrusted = true;
            }
            // The warning box is shown at most once per trust attempt; _resources is null only
            // when the mocking constructor was used.
            if (ShowNotTrusted && _resources != null)
            {
                string mbTitle = _resources.GetString("ConnectionNotTrustedLinkButton");
                string mbBody = _resources.GetString("UnableToVerifyCertificateText");
                MessageBox.Show(mbBody, mbTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            window.WindowStyle = old;
            window.IsEnabled = true;
            ValidatingInput = false;
        }

        /// <summary>
        /// Cancels the login operation.
        /// </summary>
        /// <returns>True.</returns>
        private async Task<bool> CancelLogin()
        {
            // The zero delay gives this method an await, so the cancel call runs on the calling
            // thread.
            await Task.Delay(0);
            _ippsAuthenticate.IppsAuthenticateCancel();
            return true;
        }

        /// <summary>
        /// Handles the login operation.
        /// </summary>
        /// <param name="password">The password entered by the user.</param>
        /// <returns>True if the login succeeded, false otherwise.</returns>
        private async Task<bool> HandleLogin(string password)
        {
            bool result = false;
            ValidatingInput = true;
            Status = UserPromptStatus.Unknown;
            // outError is set by the authenticate call inside the task, and it is read only after
            // the await finishes.
            bool outError = false;
            await Task.Run(() =>
            {
                // The call runs off the UI thread so the dialog stays responsive while the server
                // replies.
                return result = _ippsAuthenticate.IppsAuthenticate(UserPromptText, password, RememberMe, out outError);
            });
            // A rejected login with no connection error is shown as a credential error. A
            // connection error is checked only after the success case.
            if (!result && !outError)
            {
                Status = UserPromptStatus.Error;
            }
            else if (result)
            {
                Status = UserPromptStatus.Success;
            } else if (outError)
            {
                Status = UserPromptStatus.ConnectionError;
            }
            // ValidatingInput is reset on every path, but an exception from the authenticate call
            // would skip this.
            ValidatingInput = false;
            return result;
        }
    }
}
