using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// This is the view model class for the Display UserPrompt View for JetAdvantage Setting
    /// </summary>
    public class JetAdvantageLoginViewModel : UserPromptViewModelBase
    {
        /// <summary>
        /// Private _endpoint variable to hold the endpoint.
        /// </summary>
        private readonly IEndPoint<IEvent> _endPoint;

        /// <summary>
        /// Private _password variable to hold the password.
        /// </summary>
        private string _password;

        /// <summary>
        /// Private variable for Remember Me.
        /// </summary>
        private bool _rememberMe;

        /// <summary>
        /// Initializes a new instance of the JetAdvantageLoginViewModel class
        /// </summary>
        /// <param name="endPoint">The JetAdvantage endpoint interface to validate User Credentials from.</param>
        public JetAdvantageLoginViewModel(IEndPoint<IEvent> endPoint)
        {
            //
            // Validate the parameters
            //
            Validator.ThrowIfNull(endPoint, "endPoint");
            // The endpoint is kept for the life of the view model and used by both cancel and
            // login to build their replies.
            _endPoint = endPoint;
            _endPoint.Subscribe(this);
            _rememberMe = true;
        }

        /// <summary>
        /// Protected constructor for mocking
        /// </summary>
        protected JetAdvantageLoginViewModel()
        {
        }

        /// <summary>
        /// Gets a value indicating whether or not to Remember Me.
        /// </summary>
        public bool RememberMe
        {
            get { return _rememberMe; }
            protected set { SetProperty(ref _rememberMe, value); }
        }

        /// <summary>
        /// Creates an instalnce of an JetAdvantageLoginViewModel object, initializing the view model with any given paramters
        /// </summary>
        /// <param name="endPoint">endPoint interface to validate user credentials</param>
        /// <returns>an IUserPromptDataContext object.</returns>
        public static IUserPromptDataContext Create(IEndPoint<IEvent> endPoint)
        {
            //
            // Validate parameters
            //
            Validator.ThrowIfNull(endPoint, "endPoint");

            //
            // return the new instance of the object
            //
            return new JetAdvantageLoginViewModel(endPoint);
        }

        /// <summary>
        /// Invoked when the user prompt cancel button is clicked.
        /// </summary>
        /// <param name="o">A parameter that is the service requested that may be null.</param>
        protected async override void OnCancelCommand(object o)
        {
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
            PasswordBox passwordBox = o.SafeCast<PasswordBox>();
            Window window = Window.GetWindow(passwordBox);
            // The password is kept in a field because HandleLogin takes no arguments and reads it
            // from here.
            _password = passwordBox.Password;
            if (await HandleLogin())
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
            Validator.UnreferencedParameter(o);
            // The prompt text must look like an e-mail address, which here means it holds at least
            // one "@".
            return !String.IsNullOrEmpty(this.UserPromptText) && this.UserPromptText.Contains("@") && base.CanExecuteOkCommand(o);
        }

        /// <summary>
        /// Cancels the login operation.
        /// </summary>
        /// <returns>True if the cancel response was sent, false otherwise.</returns>
        private async Task<bool> CancelLogin()
        {
            bool result = false;
            // The reply is built from the endpoint's current status XML, with new tags added on
            // top of it.
            string endPointString = _endPoint.GetEndPointStatusXml();
            var customData = new CustomDataXml();
            customData.SetXmlString(endPointString);
            // If the tag cannot be added, nothing is sent and this returns false; the dialog then
            // stays open.
            var res = customData.AddTagValue("ValidateCredentials", "No");
            if (res)
            {
                result = await SendEndPointXmlResponse(_endPoint, customData.GetXmlString());
            }
            return result;
        }

        /// <summary>
        /// Handles the login operation.
        /// </summary>
        /// <returns>True if the credentials response was sent, false otherwise.</returns>
        private async Task<bool> HandleLogin()
        {
            bool result = false;
            ValidatingInput = true;
            Status = UserPromptStatus.Unknown;
            string endPointString = _endPoint.GetEndPointStatusXml();
            var customData = new CustomDataXml();
            customData.SetXmlString(endPointString);
            var res = customData.AddTagValue("ValidateCredentials", "Yes");
            // The && stops at the first tag that fails, so a partial credential set is never sent.
            res = res && customData.AddTagValue("Email", this.UserPromptText);
            res = res && customData.AddTagValue("Password", _password);
            if (res)
            {
                // A failure to add RememberMe is ignored, so the reply is still sent without it.
                if (RememberMe)
                {
                    customData.AddTagValue("RememberMe", "Yes");
                }
                else
                {
                    customData.AddTagValue("RememberMe", "No");
                }
                // This result only says the reply was sent; it does not say whether the
                // credentials were accepted.
                result = await SendEndPointXmlResponse(_endPoint, customData.GetXmlString());
            }
            ValidatingInput = false;
            return result;
        }
    }
}
