using System.ComponentModel.Composition;
using System.Windows;
using IXVEVO.DeliveryAndStatus.Desktop.App.Views;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Services
{
    /// <summary>
    /// Shows, modally, the prompt a job's end point asks for.
    /// </summary>
    [Export(typeof(IUserPromptPresenter))]
    public class UserPromptPresenter : IUserPromptPresenter
    {
        private readonly IViewModelResources _resources;
        private Window _activePrompt;

        [ImportingConstructor]
        public UserPromptPresenter(IViewModelResources resources)
        {
            _resources = resources;
        }

        public bool IsUserPromptActive
        {
            get { return _activePrompt != null; }
        }

        public bool Show(ContentJobViewModel jobVm)
        {
            // A missing job model or delivery leaves a null end point, for which no prompt is
            // chosen.
            var delivery = jobVm.JobModel == null ? null : jobVm.JobModel.JobDelivery;
            var endPoint = delivery == null ? null : delivery.EndPoint;
            Window window;
            switch (UserPromptChooser.Choose(endPoint, delivery == null ? null : delivery.ServiceType))
            {
                case UserPromptKind.CloudSignIn:
                    window = new CloudSignInWindow { DataContext = JetAdvantageLoginViewModel.Create(endPoint) };
                    break;
                case UserPromptKind.IppsSignIn:
                    // The cast holds because IppsSignIn is chosen only for end points that
                    // implement IIPPSAuththenticate.
                    window = new IppsSignInWindow { DataContext = IppsLoginViewModel.Create((IIPPSAuththenticate)endPoint, _resources) };
                    break;
                case UserPromptKind.CloudEmailRegistration:
                    window = new CloudPinRegistrationWindow { DataContext = CloudPinRegistrationViewModel.Create(jobVm, RegistrationInputMode.UserEmail) };
                    break;
                case UserPromptKind.CloudPinRegistration:
                    // This is the same window as the email case; only the input mode differs.
                    window = new CloudPinRegistrationWindow { DataContext = CloudPinRegistrationViewModel.Create(jobVm, RegistrationInputMode.UserPin) };
                    break;
                case UserPromptKind.WirelessDirectPassphrase:
                    window = new PassphraseWindow { DataContext = WirelessDirectPassphraseViewModel.Create(endPoint, _resources) };
                    break;
                case UserPromptKind.CheckDevice:
                    window = new CheckDeviceWindow { DataContext = CheckDeviceViewModel.Create(endPoint) };
                    break;
                default:
                    return false;
            }
            // Set before ShowDialog, which blocks until the window closes, so that
            // CloseActivePrompt can reach the window meanwhile.
            _activePrompt = window;
            try
            {
                // A window closed without DialogResult true, including one closed by
                // CloseActivePrompt, counts as false.
                return window.ShowDialog() == true;
            }
            finally
            {
                // Cleared even if the dialog throws.
                _activePrompt = null;
            }
        }

        public void CloseActivePrompt()
        {
            if (_activePrompt != null)
            {
                _activePrompt.Close();
            }
        }
    }
}
