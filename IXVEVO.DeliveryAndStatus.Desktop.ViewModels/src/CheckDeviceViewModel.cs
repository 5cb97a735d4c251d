namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    using System;
    using System.Windows;
    using App.Interfaces;
    using IXVEVO.Models.EndPoints.Events;
    using IXVEVO.Models.EndPoints.Interfaces;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Observe.Interfaces;
    using Microsoft.Practices.Prism.Commands;
    using IXVEVO.Models.Core;

    /// <summary>ViewModel used to inform the application of the status Client device.</summary>
    public class CheckDeviceViewModel : UserPromptViewModelBase
    {
        #region private members

        /// <summary>
        /// Device status text field.
        /// </summary>
        private string _deviceStatusText;

        /// <summary>
        /// True when the status text is non-empty.
        /// </summary>
        private bool _isStatusTextAvailable;

        /// <summary>
        /// Device address field.
        /// </summary>
        private string _deviceAddress;

        /// <summary>
        /// Device model field.
        /// </summary>
        private string _deviceModel;

        /// <summary>
        /// Device URI field.
        /// </summary>
        private Uri _deviceEwsUri;

        /// <summary>
        /// Endpoint backing field.
        /// </summary>
        private IEndPoint<IEvent> _endPoint;

        #endregion

        /// <summary>Initializes a new instance of the CheckDeviceViewModel class.</summary>
        /// <param name="endPoint">The endpoint.</param>
        protected CheckDeviceViewModel(IEndPoint<IEvent> endPoint)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");

            _endPoint = endPoint;
            // The view model subscribes to endpoint events here and unsubscribes only when the
            // close command receives a Window.
            _endPoint.Subscribe(this);
            // This prompt always starts in the error state.
            Status = UserPromptStatus.Error;

            // Allocate close command
            CloseCommand = new DelegateCommand<object>(OnCloseCommand);
        }

        /// <summary>Initializes a new instance of the CheckDeviceViewModel class
        /// without an endpoint.</summary>
        protected CheckDeviceViewModel()
        {
            // Allocate close command
            CloseCommand = new DelegateCommand<object>(OnCloseCommand);
        }

        #region Properties

        /// <summary>Gets the device status text.</summary>
        public string DeviceStatusText
        {
            get { return _deviceStatusText; }
            protected set
            {
                // The availability flag is recomputed only when the text actually changes.
                if (SetProperty(ref _deviceStatusText, value))
                {
                    IsStatusTextAvailable = !string.IsNullOrEmpty(_deviceStatusText);
                }
            }
        }

        /// <summary>Gets a value indicating whether the status text is non-empty.</summary>
        public bool IsStatusTextAvailable
        {
            get { return _isStatusTextAvailable; }
            protected set { SetProperty(ref _isStatusTextAvailable, value); }
        }

        /// <summary>Gets the device address.</summary>
        public string DeviceAddress
        {
            get { return _deviceAddress; }
            protected set { SetProperty(ref _deviceAddress, value); }
        }

        /// <summary>Gets the device model.</summary>
        public string DeviceModel
        {
            get { return _deviceModel; }
            protected set { SetProperty(ref _deviceModel, value); }
        }

        /// <summary>Gets the device URI.</summary>
        public Uri DeviceEwsUri
        {
            get { return _deviceEwsUri; }
            protected set { SetProperty(ref _deviceEwsUri, value); }
        }

        /// <summary>Gets the close command delegate.</summary>
        public DelegateCommand<object> CloseCommand { get; protected set; }

        #endregion

        #region Methods

        /// <summary>Factory method to create Check Device ViewModel.</summary>
        /// <param name="endPoint">The device endpoint.</param>
        /// <returns>
        /// Check device view model instance.
        /// </returns>
        public static IUserPromptDataContext Create(IEndPoint<IEvent> endPoint)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");
            var viewModel = new CheckDeviceViewModel(endPoint);
            // Device fields are filled right away so the prompt does not wait for the next
            // endpoint event to show data.
            viewModel.ProcessEndPointCondition();

            return viewModel;
        }

        /// <summary>
        /// Provides the observer with new data.
        /// </summary>
        /// <param name="value">The current notification information.</param>
        /// <param name="observable">The IHPObserver for which to provide notifications.</param>
        public override void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            Validator.ThrowIfNull(value, "value");
            Validator.ThrowIfNull(observable, "observable");
            // Only endpoint state events refresh the device fields; every event is still passed on
            // to the base class.
            if (value is EndPointStateEvent)
            {
                ProcessEndPointCondition();
            }

            base.OnNext(value, observable);
        }

        #region Event Handlers

        /// <summary>Handles closing of current View.</summary>
        /// <param name="o">The o.</param>
        protected virtual void OnCloseCommand(object o)
        {
            Window dialog = Validator.SafeCast<Window>(o);
            // When the argument is not a Window, nothing happens, and the subscription is kept.
            if (dialog != null)
            {
                // Unsubscribing before closing stops endpoint events from reaching a view model
                // whose dialog is gone.
                _endPoint.Unsubscribe(this);
                dialog.Close();
            }
        }

        #endregion

        /// <summary>Refreshes device information depending on endpoint status.</summary>
        private void ProcessEndPointCondition()
        {
            // Fields update only in the DeviceError state; in other states they keep their last
            // values.
            if (_endPoint.Status.State == EndPointState.DeviceError)
            {
                DeviceAddress = _endPoint.Address;
                DeviceModel = _endPoint.Name;
                DeviceStatusText = _endPoint.Status.Status;
                if (!string.IsNullOrEmpty(_endPoint.Status.DetailedStatusXML))
                {
                    var customDataXml = new CustomDataXml();
                    customDataXml.SetXmlString(_endPoint.Status.DetailedStatusXML);
                    string deviceUrl = null;
                    if (customDataXml.GetTagValue("DeviceUri", out deviceUrl))
                    {
                        // The Uri constructor throws when the DeviceUri tag value is not a valid
                        // absolute URI.
                        DeviceEwsUri = new Uri(deviceUrl);
                    }
                }
            }
        }
        #endregion
    }
}
