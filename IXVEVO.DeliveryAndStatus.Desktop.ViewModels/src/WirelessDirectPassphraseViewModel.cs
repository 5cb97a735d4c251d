using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// Wrapper of a EndPoint model object, and attaches published events to set a view model individually.
    /// </summary>
    public class WirelessDirectPassphraseViewModel : UserPromptViewModelBase
    {
        /// <summary>
        /// The wireless direct password (DWPassword) must be 8 characters long.
        /// </summary>
        private const int PASSPHRASE_REQUIRED_LENGTH = 8;

        /// <summary>
        /// Never null after the private constructor; it is both the event source and the target of
        /// the passphrase response.
        /// </summary>
        private readonly IEndPoint<IEvent> _endPoint;


        /// <summary>
        /// Set after the first cancel so that repeated cancel clicks call the base cancel only
        /// once.
        /// </summary>
        private bool _canceled;

        /// <summary>
        /// Constructs an object with the given source and publishes events and registers for those events to update its own state.
        /// </summary>
        /// <param name="endPoint">The source object that is observed.</param>
        private WirelessDirectPassphraseViewModel(IEndPoint<IEvent> endPoint, IViewModelResources resources)
            : this()
        {
            Validator.ThrowIfNull(endPoint, "endPoint");

            _endPoint = endPoint;
            // The view model subscribes itself to the end point's events as soon as it is built.
            _endPoint.Subscribe(this);

            // With no resources WindowTitle stays null.
            if (resources != null)
            {
                if (!string.IsNullOrEmpty(endPoint.Address))
                {
                    var template = resources.GetString("PassphraseRequiredTemplate");
                    // The template is formatted with the end point address as argument {0}.
                    WindowTitle = string.Format(template, endPoint.Address);
                }
                else
                {
                    WindowTitle = resources.GetString("PassphraseTitle");
                }
            }
        }

        protected WirelessDirectPassphraseViewModel()
        {
        }

        /// <summary>
        /// Checks for null here too, so a null end point fails before any construction work is
        /// done.
        /// </summary>
        public static IUserPromptDataContext Create(IEndPoint<IEvent> endPoint, IViewModelResources resources)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");

            return new WirelessDirectPassphraseViewModel(endPoint, resources);
        }

        public string WindowTitle { get; protected set; }

        /// <summary>
        /// Returns false without sending anything when the end point has no status XML, and also
        /// when the passphrase length is wrong.
        /// </summary>
        private async Task<bool> ApplyPassphrase()
        {
            bool passphraseApplied = false;

            CustomDataXml xmlData = new CustomDataXml();
            var endPointStatusXml = _endPoint.GetEndPointStatusXml();

            if (!string.IsNullOrEmpty(endPointStatusXml))
            {
                // user input validation should here
                if (UserPromptText.Length != PASSPHRASE_REQUIRED_LENGTH)
                {
                    // Only the status is set on a wrong length; the prompt stays open because
                    // false is returned.
                    Status = UserPromptStatus.Error;
                }
                else
                {
                    xmlData.SetXmlString(endPointStatusXml);
                    // The passphrase is added to a copy of the end point status XML and the whole
                    // document is sent back as the response.
                    xmlData.AddTagValue("DWPassword", UserPromptText);

                    passphraseApplied = await SendEndPointXmlResponse(_endPoint, xmlData.GetXmlString());
                }
            }

            return passphraseApplied;
        }



        protected override async void OnOkCommand(object o)
        {
            ValidatingInput = true;

            // must get window reference here before applyTask awaits
            var passwordEditControl = Validator.SafeCast<PasswordBox>(o);
            // The window is captured before the await because the control may be detached or the
            // window closed by the time the await returns.
            var window = Window.GetWindow(passwordEditControl);

            // since single UserPrompt for now we got the text directly from the control
            UserPromptText = passwordEditControl.Password;

            bool passphrasedApplied = await ApplyPassphrase();

            if (passphrasedApplied)
            {
                // The base OK handler receives the window, not the control passed in, and runs
                // only after the device accepts the passphrase.
                base.OnOkCommand(window);
            }

            // Also reset when the passphrase is rejected, so the user can try again.
            ValidatingInput = false;
        }

        protected override async void OnCancelCommand(object o)
        {
            ValidatingInput = true;     // prevent button mash before async operation completes

            // The empty text fails the 8-character check, so ApplyPassphrase cannot send a
            // passphrase on cancel.
            UserPromptText = string.Empty;  // clear the control on cancel

            bool passphraseApplied = await ApplyPassphrase();

            // This is in place intentionally: The operator MUST supply a valid passphrase OR the job MUST
            // time-out with the delivery service.          

            if (!passphraseApplied && !_canceled)      // This is the passphraseApplied failure requirement.            
            {
                // Runs only on the first cancel where nothing was applied.
                base.OnCancelCommand(o);
                _canceled = true;
            }

            ValidatingInput = false;
        }





    }
}
