/*
 * Runs a registration prompt for a delivery endpoint. It first asks for an email address, or a
 * server address when the endpoint is an EpeDeliveryEndPoint, and then asks for a pin of fixed
 * length. Create builds the view model from a job's endpoint, subscribes it to that endpoint's
 * events and pre-fills its fields from the endpoint status XML. State events arriving in OnNext
 * switch InputMode and MaxPinLength, and CanExecuteOkCommand and OnOkCommand read these to decide
 * what to validate and send. Each send reads the current status XML, adds or removes tags named
 * after RegistrationInputMode values, and hands the changed XML back to the endpoint.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.EndPoints.Events;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.Models.EndPoints;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    ///   Defines behavior for ViewModel responsible for displaying EPrint Cloud Pin to the user
    /// </summary>
    public class CloudPinRegistrationViewModel : UserPromptViewModelBase
    {
        /// <summary>
        /// Exact pin lengths accepted: 4 characters for the standard cloud pin and 8 for the
        /// enterprise pin.
        /// </summary>
        private const int EPRINT_CLOUD_PIN_LENGTH = 4;
        private const int EPRINT_ENTERPRISE_CLOUD_PIN_LENGTH = 8;

        /// <summary>
        /// Set only by the private constructor; every read and write of status XML in this class
        /// goes through it.
        /// </summary>
        private readonly IEndPoint<IEvent> _endPoint;
        private string _registrationEmail;
        private string _serverAddress;
        private RegistrationInputMode _inputMode;


        #region constructor

        /// <summary>
        ///   Initializes new instance of <see cref="CloudPinRegistrationViewModel" /> class.
        /// </summary>
        /// <param name="endPoint"> EndPoint for which the registration is requested </param>
        private CloudPinRegistrationViewModel(IEndPoint<IEvent> endPoint) : 
            this(RegistrationInputMode.UserEmail)
        {
            Validator.ThrowIfNull(endPoint, "endPint");
            _endPoint = endPoint;
            // Subscribing here routes the endpoint's events to OnNext, which is how the prompt
            // moves between its input modes.
            _endPoint.Subscribe(this);
        }


        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected CloudPinRegistrationViewModel(RegistrationInputMode registrationInputMode)
        {
            // Starts in the given mode with the 4-character pin length; Create and OnNext may
            // change both later.
            InputMode = registrationInputMode;

            MaxPinLength = EPRINT_CLOUD_PIN_LENGTH;
        }
        #endregion

        #region methods

        /// <summary>
        ///   Creates the viewModel
        /// </summary>
        /// <param name="jobViewModel"> ViewModel representing the job </param>
        /// <param name="inputMode"></param>
        /// <returns> New instance if <see cref="CloudPinRegistrationViewModel" /> class </returns>
        public static IUserPromptDataContext Create(ContentJobViewModel jobViewModel, RegistrationInputMode inputMode)
        {
            // Each link in the chain to the endpoint is checked, so a missing one fails here with
            // its own name before the private constructor subscribes.
            Validator.ThrowIfNull(jobViewModel, "jobViewModel");
            Validator.ThrowIfNull(jobViewModel.JobModel, "jobViewModel.JobModel");
            Validator.ThrowIfNull(jobViewModel.JobModel.JobDelivery, "jobViewModel.JobModel.JobDelivery");
            Validator.ThrowIfNull(jobViewModel.JobModel.JobDelivery.EndPoint, "jobViewModel.JobModel.JobDelivery.EndPoint");

            // The mode passed by the caller replaces the UserEmail default set by the chained
            // constructor, and the enterprise pin mode takes its 8-character length at once.
            var  viewModel = new CloudPinRegistrationViewModel(jobViewModel.JobModel.JobDelivery.EndPoint)
                                       {
                                           InputMode = inputMode,
                                           MaxPinLength = inputMode == RegistrationInputMode.EpeUserPin ? EPRINT_ENTERPRISE_CLOUD_PIN_LENGTH : EPRINT_CLOUD_PIN_LENGTH
                                       };
            
            // Copies any email, pin text and server address already stored in the endpoint's
            // status XML into the prompt.
            viewModel.ProcessEndPointStatusXml();
            return viewModel;
        }

        /// <summary>
        /// Allow switching between 2 modes.  First get  email, and then pin
        ///
        /// </summary>
        public RegistrationInputMode InputMode
        {
            get
            {
                return _inputMode;
            }
            set
            {
                this.SetProperty(ref _inputMode, value, "InputMode");
            }
        }

        public string RegistrationEmail
        {
            get
            {
                return _registrationEmail;
            }
            set
            {
                // SetProperty returns true only when the value changed, so the OK command
                // re-checks whether it can run only after real edits.
                if (this.SetProperty(ref _registrationEmail, value, "RegistrationEmail"))
                {
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string ServerAddress
        {
            get
            {
                return _serverAddress;
            }
            set
            {
                // Same rule as RegistrationEmail: only a real change re-checks the OK command.
                if (this.SetProperty(ref _serverAddress, value, "ServerAddress"))
                {
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Length limit for pin entry: 4 by default and 8 in the enterprise pin mode.
        /// </summary>
        public int MaxPinLength { get; protected set; }
        #endregion


        public override void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(value, "value");
            Validator.ThrowIfNull(observable, "observable");

            // Only endpoint state events are handled; any other event returns without reaching
            // base.OnNext.
            var stateEvent = value as EndPointStateEvent;
            if (stateEvent != null)
            {
                switch (stateEvent.State)
                {
                    case EndPointState.PromptingUserForEmail:
                        // The concrete type of the endpoint, not the event, decides whether the
                        // enterprise flow (server address, then an 8-character pin) is used.
                        if (_endPoint is EpeDeliveryEndPoint)
                        {
                            InputMode = RegistrationInputMode.EpeServerAddress;
                        }
                        else
                        {
                            InputMode = RegistrationInputMode.UserEmail;
                        }
                        break;

                    case EndPointState.PromptingUserForPin:
                        if (_endPoint is EpeDeliveryEndPoint)
                        {
                            InputMode = RegistrationInputMode.EpeUserPin;
                            MaxPinLength = EPRINT_ENTERPRISE_CLOUD_PIN_LENGTH;
                        }
                        else
                        {
                            InputMode = RegistrationInputMode.UserPin;
                            MaxPinLength = EPRINT_CLOUD_PIN_LENGTH;
                        }

                        break;
                }

                // Runs after InputMode and MaxPinLength are updated, and also for states that the
                // switch ignores.
                base.OnNext(value, observable);
            }
        }

        protected override async void OnCancelCommand(object o)
        {
            // Clears any registration values already stored in the status XML before the prompt
            // closes.
            string endpointStatusXml = _endPoint.GetEndPointStatusXml();

            CustomDataXml data = new CustomDataXml();
            data.SetXmlString(endpointStatusXml);

            // remove email + pin
            bool removed = data.RemoveTag(RegistrationInputMode.UserEmail.ToString())
                            && data.RemoveTag(RegistrationInputMode.UserPin.ToString()) 
                            && data.RemoveTag(RegistrationInputMode.EpeServerAddress.ToString());

            // send back to endpoint - it will respond with new endpoint status xml but that'll be ignored
            if (removed)
            {
                await SendEndPointXmlResponse(_endPoint, data.GetXmlString());
            }

            // The base cancel runs whether or not a response was sent.
            base.OnCancelCommand(o);
        }

        protected override bool CanExecuteOkCommand(object o)
        {
            var result = false;

            // Example: in UserPin mode the text " 1234 " trims to "1234", which has length 4 and
            // passes, while "12345" fails. Null or empty text leaves the result false.
            switch (InputMode)
            {
                case RegistrationInputMode.UserEmail:
                case RegistrationInputMode.EpeServerAddress:
                    // Email Address / Server Url is optional
                    result = true;

                    break;
                case RegistrationInputMode.UserPin:
                    if (!String.IsNullOrEmpty(UserPromptText))
                    {
                        // The trimmed text is written back to UserPromptText, so checking the
                        // command also normalises the input.
                        UserPromptText = UserPromptText.Trim();
                        result = (UserPromptText.Length >= EPRINT_CLOUD_PIN_LENGTH) && 
                                 (UserPromptText.Length <= EPRINT_CLOUD_PIN_LENGTH);
                    }
                    break;

                case RegistrationInputMode.EpeUserPin:
                    if (!String.IsNullOrEmpty(UserPromptText))
                    {
                        UserPromptText = UserPromptText.Trim();
                        result = (UserPromptText.Length >= EPRINT_ENTERPRISE_CLOUD_PIN_LENGTH) &&
                                 (UserPromptText.Length <= EPRINT_ENTERPRISE_CLOUD_PIN_LENGTH);
                    }
                    break;
            }


            // OK is enabled only when both this mode check and the base check pass.
            return result && base.CanExecuteOkCommand(o);
        }

        protected override async void OnOkCommand(object o)
        {
            // ValidatingInput stays true across the awaited registration call and is reset once
            // the switch finishes.
            ValidatingInput = true;

            switch (InputMode)
            {
                case RegistrationInputMode.UserPin:
                case RegistrationInputMode.EpeUserPin:
                    if (await RegisterPin())
                    {
                        base.OnOkCommand(o);
                    }
                    break;

                // The email and server modes do not call base.OnOkCommand. They only reset Status
                // to Unknown after a successful send, and the move to pin entry comes through
                // OnNext.
                case RegistrationInputMode.EpeServerAddress:
                    if (await RegisterEmailAndServer())
                    {
                        Status = UserPromptStatus.Unknown;
                    }
                    break;

                case RegistrationInputMode.UserEmail:
                    if (await RegisterEmail())
                    {
                        Status = UserPromptStatus.Unknown;
                    }
                    break;
            }

            ValidatingInput = false;
        }

        /// <summary>
        /// Returns false without contacting the endpoint when no email is entered. Otherwise it
        /// adds the email tag to the current status XML and returns the result of sending it back.
        /// </summary>
        private async Task<bool> RegisterEmail()
        {
            bool result = false;

            if (!string.IsNullOrEmpty(RegistrationEmail))
            {
                CustomDataXml data = new CustomDataXml();
                string endpointStatusXml = _endPoint.GetEndPointStatusXml();
                data.SetXmlString(endpointStatusXml);

                result = data.AddTagValue(RegistrationInputMode.UserEmail.ToString(), RegistrationEmail);

                if (result)
                {
                    result = await SendEndPointXmlResponse(_endPoint, data.GetXmlString());
                }
            }

            return result;
        }

        private async Task<bool> RegisterEmailAndServer()
        {
            bool result = false;

            // OK can run with these fields empty; in that case nothing is sent, false is returned
            // and Status is left as it was.
            if (!string.IsNullOrEmpty(RegistrationEmail) && !string.IsNullOrEmpty(ServerAddress))
            {
                CustomDataXml data = new CustomDataXml();
                string endpointStatusXml = _endPoint.GetEndPointStatusXml();
                data.SetXmlString(endpointStatusXml);

                result = data.AddTagValue(RegistrationInputMode.UserEmail.ToString(), RegistrationEmail)
                        && data.AddTagValue(RegistrationInputMode.EpeServerAddress.ToString(), ServerAddress);

                if (result)
                {
                    result = await SendEndPointXmlResponse(_endPoint, data.GetXmlString());
                }
            }

            return result;
        }

        private async Task<bool> RegisterPin()
        {
            // Pin text must be present. The pin is stored under the UserPin tag in both pin modes,
            // on top of the existing status XML when there is any.
            Validator.ThrowIfNullOrEmpty(UserPromptText, "UserPromptText");
            bool registered = false;

            CustomDataXml           data     = new CustomDataXml();
            string endpointStatusXml = _endPoint.GetEndPointStatusXml();

            if (!String.IsNullOrEmpty(endpointStatusXml))
            {
                data.SetXmlString(endpointStatusXml);
            }

            if (data.AddTagValue(RegistrationInputMode.UserPin.ToString(), UserPromptText))
            {
                // Unlike the email paths, the pin is passed straight to
                // SetEndPointStatusResponseXml on a worker thread, and its return value becomes
                // the result.
                await Task.Run(() => registered = _endPoint.SetEndPointStatusResponseXml(data.GetXmlString()));
            }

             return registered;
        }

        /// <summary>
        /// A missing tag leaves the matching property unchanged, and each setter raises its change
        /// notification as a value is copied in.
        /// </summary>
        private void ProcessEndPointStatusXml()
        {
            CustomDataXml data = new CustomDataXml();
            string endpointStatusXml = _endPoint.GetEndPointStatusXml();

            if (!String.IsNullOrEmpty(endpointStatusXml))
            {
                data.SetXmlString(endpointStatusXml);

                string tagValue;
                if (data.GetTagValue(RegistrationInputMode.UserEmail.ToString(), out tagValue))
                {
                    RegistrationEmail = tagValue;
                }

                if (data.GetTagValue(RegistrationInputMode.UserPin.ToString(), out tagValue))
                {
                    UserPromptText = tagValue;
                }

                if (data.GetTagValue(RegistrationInputMode.EpeServerAddress.ToString(), out tagValue))
                {
                    ServerAddress = tagValue;
                }
            }
        }
    }
}
