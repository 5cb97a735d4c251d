using System.Windows;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Views
{
    public partial class MainWindow : Window
    {
        private readonly Services.ViewModelResources _resources = new Services.ViewModelResources();

        public MainWindow()
        {
            InitializeComponent();
        }

        // Closing the queue window hides it; the app goes on in the tray.
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Application.Shutdown still closes the window, since WPF ignores a cancelled Closing
            // during shutdown.
            e.Cancel = true;
            // The tray shows this same window again, and a closed WPF window cannot be shown
            // again.
            Hide();
        }

        private void OnAbout(object sender, RoutedEventArgs e)
        {
            // Owned by the queue window so that it stays above it. ShowDialog blocks until the
            // About box closes.
            new AboutWindow { Owner = this, DataContext = new AboutViewModel(_resources) }.ShowDialog();
        }
    }

    public partial class CloudSignInWindow : Window
    {
        public CloudSignInWindow()
        {
            InitializeComponent();
        }
    }

    public partial class IppsSignInWindow : Window
    {
        public IppsSignInWindow()
        {
            InitializeComponent();
        }
    }

    public partial class CloudPinRegistrationWindow : Window
    {
        public CloudPinRegistrationWindow()
        {
            InitializeComponent();
        }
    }

    public partial class PassphraseWindow : Window
    {
        public PassphraseWindow()
        {
            InitializeComponent();
        }
    }

    public partial class CheckDeviceWindow : Window
    {
        public CheckDeviceWindow()
        {
            InitializeComponent();
        }
    }

    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
