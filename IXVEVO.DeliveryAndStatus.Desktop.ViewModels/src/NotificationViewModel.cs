/*
 * Keeps a system tray tooltip and icon kind in step with the delivery queue view model, and turns
 * tray menu commands into shell action events. The constructor subscribes reusable handlers to the
 * queue's collection and status events. As jobs are added or removed, the same status handler is
 * attached to or detached from each content job, so a job status change refreshes the tray and is
 * re-raised on JobStatusEvent. A 200 ms dispatcher timer also refreshes the tray between events.
 * Exit requests go through TryExitApp, and Dispose stops the timer and detaches the handlers from
 * the queue and its current jobs.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.Core;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System.ComponentModel.Composition;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels {
	/// <summary>
	/// With the Shared creation policy, MEF hands one instance to every importer in the same
	/// container.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class NotificationViewModel : BindableBase, IDisposable {
		#region Fields

		private bool _canExitApp;
		private string _toolTipText;
		/// <summary>
		/// Both handler instances are kept so the same objects can be passed to RemoveHandler when
		/// jobs leave the queue and in Dispose.
		/// </summary>
		private readonly DirectedEventHandler<NotifyCollectionChangedEventArgs> _jobCollectionEventHandler;
		private readonly DirectedEventHandler<DeliveryEventArgs> _jobStatusEventHandler;
		/// <summary>
		/// Created lazily by the JobStatusEvent and ShellCommandEvent properties.
		/// </summary>
		private WeakEvent<DeliveryEventArgs> _jobStatusEvent;
		private WeakEvent<ShellActionEventArgs> _shellCommandEvent;
		private readonly DeliveryQueueViewModel _deliveryQueueViewModel;
		private readonly IViewModelResources _resources;
		private bool _isQueuePaused;
		private SystemTrayIconKind _systemTrayIconKind;
		private readonly DispatcherTimer _notificationQueueEventTimer;
		/// <summary>
		/// Set once disposal has run, so a second Dispose call or the finalizer does nothing more.
		/// </summary>
		protected bool Disposed;
		#endregion

		#region Constructors

		[ImportingConstructor]
		public NotificationViewModel(DeliveryQueueViewModel deliveryQueueViewModel, IViewModelResources resources) {
			Validator.ThrowIfNull(deliveryQueueViewModel, "deliveryQueueViewModel");
			Validator.ThrowIfNull(resources, "resources");
			_deliveryQueueViewModel = deliveryQueueViewModel;
			_resources = resources;
			_jobCollectionEventHandler = new DirectedEventHandler<NotifyCollectionChangedEventArgs>(OnJobCollectionChangedEvent, this);
			_jobStatusEventHandler = new DirectedEventHandler<DeliveryEventArgs>(OnDeliveryEvent, this);
			// Only jobs reported by later Add notifications get the status handler attached.
			_deliveryQueueViewModel.JobCollectionChangedEvent.AddHandler(_jobCollectionEventHandler);
			_deliveryQueueViewModel.DeliveriesStatusChangedEvent.AddHandler(_jobStatusEventHandler);
			// Polling keeps the tooltip and icon current even when queue properties change without
			// raising an event.
			_notificationQueueEventTimer = new DispatcherTimer(DispatcherPriority.Normal) {
				Interval = TimeSpan.FromMilliseconds(200),
				IsEnabled = true
			};
			_notificationQueueEventTimer.Tick += OnHandleNotificationEvents;
			_notificationQueueEventTimer.Start();
			// The field is set directly here; the UpdateTrayIconAndToolTip call below replaces it
			// through the property.
			_toolTipText = _resources.GetString("ToolTipInitializingText");
			_isQueuePaused = deliveryQueueViewModel.AreAllJobsPaused;
			// Commands must exist before the view binds to them.
			SetupCommandDeleagtes();
			UpdateTrayIconAndToolTip(this);
		}

		/// <summary>
		/// Dispose(false) skips the detaching steps and only sets the Disposed flag.
		/// </summary>
		~NotificationViewModel() {
			Dispose(false);
		}

		#endregion

		#region Properties

		public WeakEvent<DeliveryEventArgs> JobStatusEvent {
			get { return _jobStatusEvent ?? (_jobStatusEvent = new WeakEvent<DeliveryEventArgs>()); }
		}

		public WeakEvent<ShellActionEventArgs> ShellCommandEvent {
			get { return _shellCommandEvent ?? (_shellCommandEvent = new WeakEvent<ShellActionEventArgs>()); }
		}

		public SystemTrayIconKind SystemTrayIconKind {
			get { return _systemTrayIconKind; }
			private set { SetProperty(ref _systemTrayIconKind, value); }
		}

		public DelegateCommand ShowShellWindowCommand { get; private set; }
		public DelegateCommand HideShellWindowCommand { get; private set; }
		public DelegateCommand ExitAppCommand { get; private set; }
		public DelegateCommand CancelAllJobsCommand { get; private set; }
		public DelegateCommand PauseAllJobCommand { get; private set; }
		public DelegateCommand ResumeAllJobCommand { get; private set; }

		public bool CanExitApp {
			get { return _canExitApp; }
			set { SetProperty(ref _canExitApp, value); }
		}

		public string ToolTipText {
			get { return _toolTipText; }
			private set { SetProperty(ref _toolTipText, value); }
		}

		public bool IsQueuePaused {
			get { return _isQueuePaused; }
			set { SetProperty(ref _isQueuePaused, value); }
		}

		#endregion

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Forcing makes TryExitApp skip both prompts, so CanExitApp becomes true and CloseApp is
		/// always raised after shutdown.
		/// </summary>
		public void HandleStopDeliveriesAndExitApp() {
			_deliveryQueueViewModel.Shutdown(true);
			TryExitApp(true);
		}

		#region Implementation of IDisposable

		protected virtual void Dispose(bool disposing) {
			if (!Disposed) {
				if (disposing) {
					_notificationQueueEventTimer.Stop();
					_notificationQueueEventTimer.Tick -= OnHandleNotificationEvents;
					_deliveryQueueViewModel.JobCollectionChangedEvent.RemoveHandler(_jobCollectionEventHandler);
					_deliveryQueueViewModel.DeliveriesStatusChangedEvent.RemoveHandler(_jobStatusEventHandler);
					// These jobs had the status handler attached when they were added, so it is
					// detached from them here.
					foreach (var ji in _deliveryQueueViewModel.JobQueue.OfType<ContentJobViewModel>()) {
						ji.JobStatusEvent.RemoveHandler(_jobStatusEventHandler);
					}
				}
				Disposed = true;
			}
		}

		#endregion

		#region Event Handlers

		private void OnJobCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs eventArgs) {
			Validator.ThrowIfNull(eventArgs, "eventArgs");
			// Replace, Move and Reset notifications fall through, so no handlers are attached or
			// detached for them.
			switch (eventArgs.Action) {
				case NotifyCollectionChangedAction.Add:
					foreach (var ji in eventArgs.NewItems.OfType<ContentJobViewModel>()) {
						ji.JobStatusEvent.AddHandler(_jobStatusEventHandler);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var ji in eventArgs.OldItems.OfType<ContentJobViewModel>()) {
						ji.JobStatusEvent.RemoveHandler(_jobStatusEventHandler);
					}
					break;
			}
		}
		
		/// <summary>
		/// The tray state is refreshed before the event is re-raised, so listeners already see the
		/// new tooltip and icon.
		/// </summary>
		private void OnDeliveryEvent(object sender, DeliveryEventArgs deliveryEventArgs) {
			UpdateTrayIconAndToolTip(this);
			JobStatusEvent.RaiseEvent(this, deliveryEventArgs);
		}
		#endregion

		private void SetupCommandDeleagtes() {
			ShowShellWindowCommand = new DelegateCommand(() => ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.ShowShellWindow)));
			HideShellWindowCommand = new DelegateCommand(() => ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.HideShellWindow)));
			ExitAppCommand = new DelegateCommand(() => TryExitApp());
			CancelAllJobsCommand = new DelegateCommand(() => ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.CancelAllJobs)));
			// IsQueuePaused is set before the event is raised, so bound controls switch state
			// straight away.
			PauseAllJobCommand = new DelegateCommand(() => { IsQueuePaused = true; ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.PauseAllJobs)); });
			ResumeAllJobCommand = new DelegateCommand(() => { IsQueuePaused = false; ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.ResumeAllJobs)); });
		}

		/// <summary>
		/// Checks run in order. With active deliveries or a still-initializing job manager and no
		/// force, ActiveDeliveriesPrompt is raised. Otherwise, queued deliveries without force
		/// raise ReleaseJobsAndExitApp. Only when both checks pass is CanExitApp set and then
		/// CloseApp raised, so a close handler reads true.
		/// </summary>
		private void TryExitApp(bool force = false) {//forced forces closing
			if (_deliveryQueueViewModel.HasActiveDeliveries || _deliveryQueueViewModel.IsJobManagerInitializing) {
				if (!force) {
					ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.ActiveDeliveriesPrompt));
					return;
				}
			} 
			if (_deliveryQueueViewModel.HasDeliveries && !force) {
				ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.ReleaseJobsAndExitApp));
				return;
			}
			CanExitApp = true;
			ShellCommandEvent.RaiseEvent(this, new ShellActionEventArgs(ShellActionKind.CloseApp));
		}

		private void OnHandleNotificationEvents(object source, EventArgs e) {
			Validator.ThrowIfNull(source, "source");
			Validator.ThrowIfNull(e, "e");
			UpdateTrayIconAndToolTip(this);
		}

		/// <summary>
		/// Errors or needed attention take priority over all counts. Otherwise the queue count
		/// picks the text: 3 jobs give the summary template formatted with 3, 1 job gives the
		/// singular text, and 0 gives the initializing text or the no-deliveries text.
		/// </summary>
		private static void UpdateTrayIconAndToolTip(NotificationViewModel nvm) {
			var hasError = false;
			if (nvm._deliveryQueueViewModel.IsAttentionNeeded || nvm._deliveryQueueViewModel.HasErrors) {
				nvm.ToolTipText = nvm._resources.GetString("ToolTipDeliveryAttentionNeededText");
				nvm.SystemTrayIconKind = SystemTrayIconKind.Error;
				hasError = true;
			} else if (nvm._deliveryQueueViewModel.JobQueue.Count > 1) {
				nvm.ToolTipText = string.Format(nvm._resources.GetString("ToolTipDeliveriesSummaryTemplate"), nvm._deliveryQueueViewModel.JobQueue.Count);
			} else if (nvm._deliveryQueueViewModel.JobQueue.Count == 1) {
				nvm.ToolTipText = nvm._resources.GetString("ToolTipOneDeliverySummaryText");
			} else if (nvm._deliveryQueueViewModel.IsJobManagerInitializing) {
				nvm.ToolTipText = nvm._resources.GetString("ToolTipInitializingText");
			} else {
				nvm.ToolTipText = string.Format(nvm._resources.GetString("ToolTipNoDeliveriesText"));
			}
			// Without an error, the icon is Paused while all jobs are paused or the job manager is
			// initializing, and Active otherwise.
			if (!hasError) nvm.SystemTrayIconKind = nvm._deliveryQueueViewModel.AreAllJobsPaused || nvm._deliveryQueueViewModel.IsJobManagerInitializing ? SystemTrayIconKind.Paused : SystemTrayIconKind.Active;
		}
	}
}
