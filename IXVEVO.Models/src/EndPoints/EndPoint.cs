/*
 * Base for delivery end points that merges job-driven state changes with reports from an end point
 * monitor. Monitor events arriving through OnNext map the device's physical state onto the end
 * point state. Each accepted change is republished to this object's own observers as an
 * EndPointStateEvent. State changes go through NotifyEndPointStatus under _stateChangeLock, and
 * once the state is Aborted no further change is accepted there. While monitored, AllowStateChange
 * filters job-driven changes by the last physical state, but changes raised from a monitor event
 * skip that filter. Subclasses supply connecting, writing and disconnecting.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.EndPoints.Events;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network.Interfaces;
using IXVEVO.Models.Observe;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Models.Streams;

namespace IXVEVO.Models.EndPoints
{
    public abstract class EndPoint : Observable<IEvent>, IEndPoint<IEvent>, IHPObserver<IEvent>
    {
        protected EndPoint(IDeliveryAttributes attributes, INetworkConnectivityService connectivityService)
            : this()
        {
            Validator.ThrowIfNull(attributes, "attributes");
            Validator.ThrowIfNull(connectivityService, "connectivityService");
            _deliveryAttributes = attributes;
            _connectivityService = connectivityService;
        }

        protected EndPoint()
        {
            // The physical state also starts Unknown, so every state change is allowed until a
            // monitor reports.
            Status = new EndPointStatus {State = EndPointState.Unknown};
            _stateChangeLock = new object();
            _physicalEndPointState = PhysicalEndPointState.Unknown;
            RetryOnWriteFailure = false;
            DisconnectOnWriteFailure = true;
        }

        ~EndPoint()
        {
            // From the finalizer only DisposeUnmanagedResources runs, because disposing is false.
            Dispose(false);
        }

        public INetworkAdapter NetworkAdapter { get; protected set; }

        public IEndPointStatus Status { get; protected set; }

        public uint SendBufferSize { get; protected set; }

        public bool Disposed
        {
            get { return _disposed; }
        }

        public string Address { get; protected set; }

        public IDeliveryAttributes DeliveryAttributes
        {
            get { return _deliveryAttributes; }
        }

        public string Name
        {
            get
            {
                // The device name taken from the first monitor event that carried one wins; until
                // then the address is used.
                if (!string.IsNullOrEmpty(_name))
                {
                    return _name;
                }
                return Address;
            }
        }

        public bool RetryOnWriteFailure { get; set; }

        public bool DisconnectOnWriteFailure { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract Task<bool> ConnectAsync(ICancelToken cancelToken);

        public abstract void Disconnect();

        public virtual string GetEndPointStatusXml()
        {
            return _statusXml;
        }

        public virtual bool SetEndPointStatusResponseXml(string xml)
        {
            // The XML is kept as given and true is returned in every case; GetEndPointStatusXml
            // hands it back.
            _statusXml = xml;
            return true;
        }

        public abstract Task WriteAsync(byte[] buffer, int count, ICancelToken cancelToken);

        public abstract void WriteDone();

        public void OnCompleted(IHPObservable<IEvent> observable)
        {
            // The end of the monitor stream is ignored; the end point keeps its last state.
            return;
        }

        public void OnError(Exception error, IHPObservable<IEvent> observable)
        {
            // Monitor errors are passed on to this end point's own observers.
            NotifyOnError(error);
        }

        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            var epmEvent = value as EndPointMonitorEvent;
            // Events other than EndPointMonitorEvent are ignored.
            if (epmEvent != null)
                lock (_stateChangeLock)
                {
                    // The first monitor event marks the end point as monitored, from which point
                    // AllowStateChange starts filtering job-driven changes.
                    _isMonitored = true;
                    if (_endPointMonitor == null)
                    {
                        // The monitor is captured once, from the first event whose source
                        // implements IEndPointMonitor; later events do not replace it.
                        _endPointMonitor = epmEvent.Source as IEndPointMonitor<IEvent>;
                    }
                    // The physical state is recorded even while paused, so AllowStateChange sees
                    // the latest report after a resume.
                    _physicalEndPointState = epmEvent.State;
                    if (string.IsNullOrEmpty(_name))
                    {
                        _name = epmEvent.DeviceName;
                    }
                    if (Status.State != EndPointState.Paused)
                    {
                        // Lets NotifyEndPointStatus bypass AllowStateChange for changes raised by
                        // this event; C# locks are reentrant, so the nested calls can take
                        // _stateChangeLock on this thread.
                        _monitorGeneratedEvent = true;
                        Status.DetailedStatusXML = epmEvent.XML;
                        switch (epmEvent.State)
                        {
                            case PhysicalEndPointState.Interrogating:
                                NotifyEndPointStatus(EndPointState.Unknown);
                                break;
                            case PhysicalEndPointState.CommunicationFailure:
                                // A repeated communication failure while already Offline raises no
                                // new event.
                                if (Status.State != EndPointState.Offline)
                                {
                                    Status.Condition = EndPointCondition.CommunicationError;
                                    NotifyEndPointStatus(EndPointState.Offline);
                                }
                                break;
                            // An Unknown physical state is handled the same as NeedsAttention.
                            case PhysicalEndPointState.Unknown:
                            case PhysicalEndPointState.NeedsAttention:
                                HandleHardwareNeedsAttention(epmEvent);
                                break;

                            case PhysicalEndPointState.CriticalError:
                                HandleHardwareCriticalError(epmEvent);
                                break;

                            case PhysicalEndPointState.Processing:
                            case PhysicalEndPointState.Ready:
                            case PhysicalEndPointState.Idle:
                            case PhysicalEndPointState.Warning:
                                HandleHardwareReadyState(epmEvent);
                                break;

                            case PhysicalEndPointState.Offline:
                                HandleHardwareOfflineState(epmEvent);
                                break;

                            default:
                                break;
                        }
                        _monitorGeneratedEvent = false;
                    }
                    else
                    {
                        // While paused the event changes no state, and the monitor is told again
                        // to pause.
                        UpdateEndPointMonitorPauseState(true);
                    }
                }
        }


        public bool Execute(StateOperation operation)
        {
            // Unlisted operations do nothing, and true is returned for every operation.
            switch (operation)
            {
                case StateOperation.Cancel:
                    Cancel();
                    break;

                case StateOperation.Shutdown:
                    Shutdown();
                    break;

                case StateOperation.Pause:
                    // Pause and Resume still pass through NotifyEndPointStatus, so they are
                    // dropped once the state is Aborted.
                    NotifyEndPointStatus(EndPointState.Paused);
                    break;

                case StateOperation.Resume:
                    NotifyEndPointStatus(EndPointState.Resuming);
                    break;
            }

            return true;
        }
        /// <summary>
        /// Call this if Start in EndPointDelivery failed due to user cancel.
        /// </summary>
        protected virtual void Cancel()
        {
            NotifyEndPointStatus(EndPointState.Aborted);
        }

        /// <summary>
        /// Shutdown connection to end point, whether we are sending a job or waiting for job status.
        /// </summary>
        protected virtual void Shutdown()
        {
            // The monitor is told first, then the state is set, then Disconnect runs; after this
            // NotifyEndPointStatus accepts no change.
            if (_endPointMonitor != null)
            {
                _endPointMonitor.EndPointDisconnected(this);
            }
            // Under the state lock, so a monitor event handled meanwhile cannot overwrite Aborted.
            lock (_stateChangeLock)
            {
                Status.State = EndPointState.Aborted;
            }
            Disconnect();
        }

        protected virtual void NotifyEndPointStatus(EndPointState state, int byteCount = 0)
        {
            IEvent statusEvent = null;

            lock (_stateChangeLock)
            {
                // Example: monitored, with last physical state CommunicationFailure, a job-driven
                // Ready is refused and raises no event, while Busy is allowed and moves the
                // physical state to Processing.
                if (Status.State != EndPointState.Aborted &&
                    (_monitorGeneratedEvent || AllowStateChange(state)))
                {
                    // Resuming is never stored: the state becomes Active if monitored, otherwise
                    // Unknown, and the physical state is reset so the next job-driven change
                    // passes AllowStateChange.
                    if (state == EndPointState.Resuming)
                    {
                            Status.State = _isMonitored ? EndPointState.Active : EndPointState.Unknown;
                            _physicalEndPointState = PhysicalEndPointState.Unknown;
                            UpdateEndPointMonitorPauseState(false);
                    }
                    else if (state == EndPointState.Paused)
                    {
                        // Paused only pauses the monitor here; Status.State is not changed in this
                        // branch, though the event still carries Paused.
                        UpdateEndPointMonitorPauseState(true);
                    }
                    else
                    {
                        Status.State = state;
                    }
                    
                    // The byte count is replaced on every accepted change, so a call without one
                    // sets it to 0.
                    Status.Bytes = (uint) byteCount;
                    statusEvent = new EndPointStateEvent(this, state);
                }
            }

            // Observers are notified after the lock is released.
            if (statusEvent != null)
            {
                NotifyOnNext(statusEvent);
            }
        }

        protected void UpdateEndPointMonitorPauseState(bool isPaused)
        {
            if (_endPointMonitor != null)
            {
                _endPointMonitor.PauseMonitor(isPaused);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs once; DisposeManagedResources runs only on a call through Dispose(),
            // not from the finalizer.
            if (!_disposed)
            {
                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();

                _disposed = true;
            }
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }

        protected void HandleHardwareCriticalError(EndPointMonitorEvent epmEvent)
        {
            // Message and condition are set before notifying, so observers see them; they stay set
            // even if the state change is refused.
            Status.Status = epmEvent.StatusMessage;
            Status.Condition = EndPointCondition.UserInteractionRequired;
            NotifyEndPointStatus(EndPointState.Error);
        }

        protected void HandleHardwareNeedsAttention(EndPointMonitorEvent epmEvent)
        {
            Status.Status = epmEvent.StatusMessage;
            Status.Condition = EndPointCondition.UserInteractionRequired;
            NotifyEndPointStatus(EndPointState.NeedsUserInteraction);
        }


        protected void HandleHardwareOfflineState(EndPointMonitorEvent epmEvent)
        {
            Status.Status = epmEvent.StatusMessage;
            Status.Condition = EndPointCondition.Connecting;
            NotifyEndPointStatus(EndPointState.Offline);
        }

        protected void HandleHardwareReadyState(EndPointMonitorEvent empEvent)
        {
            // Called from OnNext with the lock already held; reentering it is allowed. Only the
            // listed problem or unknown states move to Ready, and any state not listed is left
            // alone.
            lock (_stateChangeLock)
            {
                switch (Status.State)
                {
                    case EndPointState.Offline:
                    case EndPointState.Error:
                    case EndPointState.NeedsUserInteraction:
                    case EndPointState.Unknown:
                    case EndPointState.Unavailable:
                        Status.Condition = EndPointCondition.Idle;
                        NotifyEndPointStatus(EndPointState.Ready);
                        break;
                    //we need to control over state to from the job EV -> EP (for state = Complete_) EV-> EP Ready.
                    case EndPointState.Ready:
                    case EndPointState.Busy:
                        break;
                }
            }
        }

        private bool AllowStateChange(EndPointState state)
        {
            // An end point that is not monitored allows every change.
            var allowStateChange = !_isMonitored;
            if (_isMonitored)
            {
                switch (_physicalEndPointState)
                {
                    case PhysicalEndPointState.Interrogating:
                    case PhysicalEndPointState.CommunicationFailure:
                    case PhysicalEndPointState.Offline:
                    case PhysicalEndPointState.NeedsAttention:
                    case PhysicalEndPointState.CriticalError:
                        // While the device reports a problem, only Resuming, Paused, Aborted and
                        // Busy get through; any other state is refused.
                        if (state == EndPointState.Resuming || state == EndPointState.Paused ||
                            state == EndPointState.Aborted)
                            allowStateChange = true;
                        else if (state == EndPointState.Busy)
                        {
                            allowStateChange = true;
                            //Exception updating physical state, state machine boy carefull!
                            _physicalEndPointState = PhysicalEndPointState.Processing;
                        }
                        break;

                    case PhysicalEndPointState.Unknown:
                    case PhysicalEndPointState.Processing:
                    case PhysicalEndPointState.Ready:
                    case PhysicalEndPointState.Idle:
                    case PhysicalEndPointState.Warning:
                        allowStateChange = true;
                        break;

                    // Physical states not listed allow no change for a monitored end point.
                    default:
                        break;
                }
            }

            return allowStateChange;
        }

        protected INetworkConnectivityService _connectivityService;
        protected IDeliveryAttributes _deliveryAttributes;
        protected bool _disposed;
        protected string _statusXml;
        protected object _stateChangeLock;
        protected bool _isMonitored;
        /// <summary>
        /// True only while OnNext is handling a monitor event.
        /// </summary>
        protected bool _monitorGeneratedEvent;
        protected PhysicalEndPointState _physicalEndPointState;
        protected string _name;
        protected IEndPointMonitor<IEvent> _endPointMonitor;
    }
}
