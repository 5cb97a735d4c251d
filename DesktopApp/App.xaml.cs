using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using System.Windows;
using IXVEVO.DeliveryAndStatus.Desktop.App.Services;
using IXVEVO.DeliveryAndStatus.Desktop.App.Views;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;

namespace IXVEVO.DeliveryAndStatus.Desktop.App
{
    /// <summary>
    /// The desktop app's start: the engine with the Print Box job monitor, the view models from
    /// their container, the queue window and the tray icon.
    /// </summary>
    public partial class App : Application
    {
        // While this named event exists, an idle manager with an empty queue does not end the app.
        private const string KeepRunningEventName = "{E3C6404F-95CB-4FEE-A6AF-3D59C12329CB}";

        private EventWaitHandle _keepRunning;
        private ContentJobManager _manager;
        private ViewModelContainer _container;
        private DeliveryQueueViewModel _queue;
        private NotificationViewModel _notification;
        // The view models' events hold their handlers weakly, so these fields keep them.
        private DirectedEventHandler<ShellActionEventArgs> _shellHandler;
        private DirectedEventHandler<DeliveryEventArgs> _jobStatusHandler;
        private MainWindow _window;
        private TrayIcon _tray;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Opens the event if it already exists. The handle stays open until OnExit, because a
            // named event lasts only while some handle to it is open.
            _keepRunning = new EventWaitHandle(false, EventResetMode.ManualReset, KeepRunningEventName);
            new ContentFactorySingleton();
            _manager = new ContentJobManager(new ContentJobQueue());
            // Both assemblies are catalogued so that the services this app exports, such as the
            // dispatcher facade and the prompt presenter, meet the view models' imports.
            _container = new ViewModelContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(DeliveryQueueViewModel).Assembly), new AssemblyCatalog(typeof(App).Assembly)));
            // These values go in before the first GetExportedValue, so the view models composed
            // below can import them.
            _container.ComposeExportedValue<IContentJobManager<IEvent>>(_manager);
            _container.ComposeExportedValue<IJobMonitor>(new PrintBoxJobMonitor(_manager));

            _queue = _container.GetExportedValue<DeliveryQueueViewModel>();
            _notification = _container.GetExportedValue<NotificationViewModel>();
            _shellHandler = new DirectedEventHandler<ShellActionEventArgs>(OnShellCommand, this);
            _notification.ShellCommandEvent.AddHandler(_shellHandler);
            _jobStatusHandler = new DirectedEventHandler<DeliveryEventArgs>(OnJobStatus, this);
            _notification.JobStatusEvent.AddHandler(_jobStatusHandler);

            _window = new MainWindow { DataContext = _queue };
            _tray = new TrayIcon(_notification);
            // The window and tray exist before job observation starts, since OnJobStatus uses
            // _tray for every finished job.
            _queue.StartObservingJobs(false);
            _window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The queue is shut down before the tray and view models it works with are disposed.
            // The container that made them follows.
            _queue.Shutdown(true);
            _tray.Dispose();
            _notification.Dispose();
            _queue.Dispose();
            _container.Dispose();
            _keepRunning.Dispose();
            base.OnExit(e);
        }

        private void OnShellCommand(object sender, ShellActionEventArgs e)
        {
            switch (e.ActionKind)
            {
                case ShellActionKind.ShowShellWindow:
                    _window.Show();
                    _window.Activate();
                    break;
                case ShellActionKind.HideShellWindow:
                    _window.Hide();
                    break;
                case ShellActionKind.CloseApp:
                    // Raises OnExit, which disposes everything created in OnStartup.
                    Shutdown();
                    break;
                case ShellActionKind.ActiveDeliveriesPrompt:
                    var resources = new ViewModelResources();
                    if (MessageBox.Show(resources.GetString("ActiveDeliveriesPromptText"), resources.GetString("AppTitle"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        _notification.HandleStopDeliveriesAndExitApp();
                    }
                    break;
                case ShellActionKind.ReleaseJobsAndExitApp:
                    // Unlike the prompt case, this stops deliveries without asking.
                    _notification.HandleStopDeliveriesAndExitApp();
                    break;
            }
        }

        private void OnJobStatus(object sender, DeliveryEventArgs e)
        {
            // Only finished jobs that carry a context get a toast.
            if (e.JobStatusContext != null && (e.Kind == DeliveryEventKind.JobSuccessful || e.Kind == DeliveryEventKind.JobError))
            {
                // The event can arrive off the UI thread, so the toast is queued to the
                // dispatcher, and this handler does not wait for it.
                Dispatcher.BeginInvoke(new Action(() => _tray.ShowToast(e.JobStatusContext, e.Kind == DeliveryEventKind.JobSuccessful)));
            }
        }
    }
}
