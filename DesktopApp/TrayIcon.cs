using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IXVEVO.DeliveryAndStatus.Desktop.App.Services;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using Microsoft.Practices.Prism.Commands;

namespace IXVEVO.DeliveryAndStatus.Desktop.App
{
    /// <summary>
    /// The tray icon: its icon and tooltip follow the notification view model, its menu runs the
    /// tray commands, and it shows a balloon for each delivered or failed job.
    /// </summary>
    public sealed class TrayIcon : IDisposable
    {
        private readonly NotificationViewModel _notification;
        private readonly NotifyIcon _icon = new NotifyIcon();
        private readonly ViewModelResources _resources = new ViewModelResources();

        public TrayIcon(NotificationViewModel notification)
        {
            _notification = notification;
            var menu = new ContextMenuStrip();
            Add(menu, "Show deliveries", notification.ShowShellWindowCommand);
            Add(menu, "Hide deliveries", notification.HideShellWindowCommand);
            Add(menu, "Pause all", notification.PauseAllJobCommand);
            Add(menu, "Resume all", notification.ResumeAllJobCommand);
            Add(menu, "Cancel all", notification.CancelAllJobsCommand);
            Add(menu, "Exit", notification.ExitAppCommand);
            _icon.ContextMenuStrip = menu;
            _icon.DoubleClick += (sender, e) => notification.ShowShellWindowCommand.Execute();
            // Dispose removes this handler, so the view model stops calling Update on a disposed
            // icon.
            notification.PropertyChanged += OnNotificationChanged;
            // The icon needs an image before it is made visible.
            Update();
            _icon.Visible = true;
        }

        public void ShowToast(IJobData job, bool successful)
        {
            string template = _resources.GetString(successful ? "JobSuccessfulToast" : "JobErrorToast");
            // The template takes the job name as {0} and the destination as {1}. The balloon is
            // asked to stay for 5000 ms.
            _icon.ShowBalloonTip(5000, _resources.GetString("AppTitle"), string.Format(template, job.JobName, job.JobDestination),
                successful ? ToolTipIcon.Info : ToolTipIcon.Error);
        }

        public void Dispose()
        {
            _notification.PropertyChanged -= OnNotificationChanged;
            // Hiding first takes the icon out of the tray at once, instead of leaving it there
            // until the pointer passes over it.
            _icon.Visible = false;
            _icon.Dispose();
        }

        private static void Add(ContextMenuStrip menu, string text, DelegateCommand command)
        {
            menu.Items.Add(text, null, (sender, e) => command.Execute());
        }

        private void OnNotificationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties change what the icon shows.
            if (e.PropertyName == nameof(NotificationViewModel.SystemTrayIconKind) || e.PropertyName == nameof(NotificationViewModel.ToolTipText))
            {
                Update();
            }
        }

        private void Update()
        {
            string tip = _notification.ToolTipText ?? string.Empty;
            // NotifyIcon.Text rejects more than 63 characters, so longer tips are cut there.
            _icon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
            // Each file that IconFile names must be built into this assembly as a resource.
            // GetResourceStream returns null for a missing one.
            var stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/" + IconFile(_notification.SystemTrayIconKind))).Stream;
            _icon.Icon = new Icon(stream);
        }

        // Active is an alias of Normal, so the file is chosen by value, never by the kind's name.
        private static string IconFile(SystemTrayIconKind kind)
        {
            switch (kind)
            {
                case SystemTrayIconKind.Error: return "TrayError.ico";
                case SystemTrayIconKind.Paused: return "TrayPaused.ico";
                default: return "TrayNormal.ico"; // Normal, also named Active
            }
        }
    }
}
