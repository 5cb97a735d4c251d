namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    using IXVEVO.Models.Cancellation.Interfaces;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
    using IXVEVO.Models.EndPoints.Interfaces;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Network.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// The base class to create and manage delivery endpoints.
    /// </summary>
    public abstract class ContentDeliveryService : DisposableBase, IContentDeliveryService
    {
        /// <summary>
        /// The maximum number of active delivery endpoints the job manager should use.
        /// </summary>
        private readonly uint _maxActiveEndPoints;

        /// <summary>
        /// The active delivery endpoints currently being used for delivery.
        /// </summary>
        private readonly List<IEndPoint<IEvent>> _activeEndPoints = new List<IEndPoint<IEvent>>();

        /// <summary>
        /// The lock for the active endpoint list.
        /// </summary>
        private readonly object _activeEndPointLock = new object();

        /// <summary>
        /// The lock for the monitor stuffs.
        /// </summary>
        private readonly object _endPointMonitorLock = new object();

        /// <summary>
        /// It is set to true when only one job per address is allowed.
        /// </summary>
        private readonly bool _restrictToOneActivePerAddress;

        /// <summary>
        /// Initializes a new instance of the ContentDeliveryService class.
        /// </summary>
        /// <param name="connectivityService">The service used to manage network connectivity.</param>
        /// <param name="maxActiveEndPoints">The maximum number of active delivery endpints.</param>
        /// <param name="restrictToOneActivePerAddress">The flag to restrict to only one job per address.</param>
        protected ContentDeliveryService(INetworkConnectivityService connectivityService, uint maxActiveEndPoints, bool restrictToOneActivePerAddress = false)
        {
            Validator.ThrowIfNull(connectivityService, "connectivityService");

            if (maxActiveEndPoints <= 0)
            {
                throw new ArgumentOutOfRangeException("maxActiveEndPoints", "Value should be greater than zero.");
            }

            this.ConnectivityService = connectivityService;
            this._maxActiveEndPoints = maxActiveEndPoints;
            this.EndPointMonitors = new List<IEndPointMonitor<IEvent>>();
            this.EndPointMonitorMap = new Dictionary<string, IEndPointMonitor<IEvent>>();
            this.MonitoredEndPoints = new List<IEndPoint<IEvent>>();
            this._restrictToOneActivePerAddress = restrictToOneActivePerAddress;
        }

        /// <summary>
        /// Gets the maximum number of active endpoints.
        /// </summary>
        public uint MaxActiveEndPoints
        {
            get { return this._maxActiveEndPoints; }
        }

        /// <summary>
        /// Gets the network connectivity service.
        /// </summary>
        protected INetworkConnectivityService ConnectivityService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the end point monitors.
        /// </summary>
        private List<IEndPointMonitor<IEvent>> EndPointMonitors
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the monitor map.
        /// </summary>
        private Dictionary<string, IEndPointMonitor<IEvent>> EndPointMonitorMap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a list of monitored end points.
        /// </summary>
        private List<IEndPoint<IEvent>> MonitoredEndPoints
        {
            get;
            set;
        }

        #region Abstract Methods

        /// <summary>
        /// Updates the state of the given delivery endpoint.
        /// </summary>
        /// <param name="endPoint">The endpoint to update.</param>
        /// <param name="cancelToken">The CancelToken to signal cancellation.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>True if the state was updated, false otherwise.</returns>
        public abstract Task<bool> UpdateDeliveryEndPointStateAsync(IEndPoint<IEvent> endPoint, ICancelToken cancelToken, int timeout);

        /// <summary>
        /// Creates an endpoint for the given job delivery.
        /// </summary>
        /// <param name="delivery">The job delivery.</param>
        /// <param name="cancelToken">The CancelToken to signal cancellation.</param>
        /// <returns>The created endpoint.</returns>
        public abstract Task<IEndPoint<IEvent>> CreateEndPointAsync(IContentJobDelivery<IEvent> delivery, ICancelToken cancelToken);

        /// <summary>
        /// Determines if this service can deliver a job with the given attributes.
        /// </summary>
        /// <param name="attributes">The delivery attributes.</param>
        /// <returns>True if the job can be delivered, false otherwise.</returns>
        public abstract bool CanDeliverJob(IDeliveryAttributes attributes);
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Waits for the remote device to be ready for the job or the job to be canceled.
        /// </summary>
        /// <param name="endPoint">The EndPoint to wait for.</param>
        /// <param name="cancelToken">The CancelToken to signal cancellation.</param>
        public virtual void WaitForEndPointReadyOrCancel(IEndPoint<IEvent> endPoint, ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            // The wait loop runs on a pool thread so the caller can stop blocking as soon as the
            // token fires, even while the loop is between polls or a monitor is still starting.
            Task task = Task.Run(async () =>
            {
                bool waitForReady = true;
                bool skipReady = false;
                IEndPointMonitor<IEvent> monitor = this.CreateEndPointMonitor(endPoint);
                if (monitor != null)
                {
                    await monitor.StartAsync(endPoint);
                }

                // The loop ends on Busy, on Aborted, on cancellation, or on Ready once a slot and
                // the address are free. Any other state keeps it polling, so a device that never
                // leaves such a state holds the caller until cancellation.
                while (waitForReady && !cancelToken.IsCancellationRequested)
                {
                    switch (endPoint.Status.State)
                    {
                        // A busy device counts as in use elsewhere, so the wait ends and the
                        // monitor keeps running.
                        case EndPointState.Busy:
                            waitForReady = false;
                            skipReady = true;
                            break;

                        case EndPointState.Ready:
                            // Ready alone is not enough: the wait goes on while all slots are
                            // taken or the address already has an active endpoint.
                            bool reached = this.ReachedMaxActiveEndPoints() || this.AddressAlreadyActive(endPoint.Address);
                            waitForReady = reached;
                            skipReady = !waitForReady;
                            break;

                        // Aborted ends the wait without setting skipReady, so a monitor started
                        // here is stopped below.
                        case EndPointState.Aborted:
                            waitForReady = false;
                            break;
                    }

                    if (waitForReady)
                    {
                        // Polls every 200 ms, but waking on the handle ends the sleep early when
                        // cancellation is requested.
                        cancelToken.WaitHandle.WaitOne(200);
                    }
                }

                // The monitor stays running only when the wait ended on Busy or on a free Ready
                // slot, and no cancellation was requested. Otherwise it is stopped here.
                if (monitor != null 
                    && (!skipReady || cancelToken.IsCancellationRequested))
                {
                    monitor.Stop(endPoint);
                }
            });

            try
            {
                // Cancellation throws here and leaves the background task running. That task sees
                // the token on its next check and stops the monitor itself. A failure inside the
                // task is thrown to the caller.
                task.Wait(cancelToken.Token);
            }
            catch (OperationCanceledException)
            {
                // A canceled wait is reported as Aborted so callers treat the endpoint as
                // unusable.
                endPoint.Status.State = EndPointState.Aborted;
            }
        }

        /// <summary>
        /// Aborts the processing of the current job on given IEndPoint.
        /// </summary>
        /// <param name="endPoint">The endpoint to be disconnected.</param>
        public virtual void Disconnect(IEndPoint<IEvent> endPoint)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");

            // The endpoint is removed from the active list first so its slot and address free up
            // before the slower teardown.
            lock (this._activeEndPointLock)
            {
                this._activeEndPoints.Remove(endPoint);
            }

            this.ReleaseEndPoint(endPoint);

            endPoint.Disconnect();
        }

        /// <summary>
        /// Connects to the given IEndPoint.
        /// </summary>
        /// <param name="endPoint">The endpoint to connect to.</param>
        /// <param name="cancelToken">The CancelToken to signal cancellation.</param>
        /// <returns>True if successfully connected, false otherwise.</returns>
        public virtual async Task<bool> ConnectAsync(IEndPoint<IEvent> endPoint, ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            bool result = false;
            bool claimed;

            // The capacity and address checks and the Add below take the lock as one step, so two
            // concurrent callers cannot both take the last slot or the same address.
            lock (this._activeEndPointLock)
            {
                claimed = this.ReachedMaxActiveEndPoints() == false
                    && this.AddressAlreadyActive(endPoint.Address) == false;
                if (claimed)
                {
                    // The slot is claimed before connecting so other callers see it as taken
                    // during the connect.
                    this._activeEndPoints.Add(endPoint);
                }
            }

            if (claimed)
            {
                IEndPointMonitor<IEvent> monitor = this.GetExistingEndPointMonitor(endPoint);
                try
                {
                    if (monitor != null)
                    {
                        await monitor.StartAsync(endPoint);
                    }

                    result = await endPoint.ConnectAsync(cancelToken);
                }
                finally
                {
                    // A failed or thrown connect gives the slot back and stops the monitor, so a
                    // retry starts from a clean state.
                    if (result == false)
                    {
                        lock (this._activeEndPointLock)
                        {
                            this._activeEndPoints.Remove(endPoint);

                            if (monitor != null)
                            {
                                monitor.Stop(endPoint);
                            }
                        }
                    }
                }

                if (result && monitor != null)
                {
                    monitor.EndPointConnected(endPoint);
                }
            }

            return result;
        }

        /// <summary>
        /// Tears down the given IEndPoint.
        /// </summary>
        /// <param name="endPoint">The endpoint to release.</param>
        public virtual void ReleaseEndPoint(IEndPoint<IEvent> endPoint)
        {
            // Only endpoints registered through CreateEndPointMonitor have monitor state to tear
            // down. The list is read and changed under the monitor lock.
            bool monitored;
            lock (this._endPointMonitorLock)
            {
                monitored = this.MonitoredEndPoints.Remove(endPoint);
            }

            if (monitored)
            {
                IEndPointMonitor<IEvent> monitor = this.GetExistingEndPointMonitor(endPoint);
                if (monitor != null)
                {
                    monitor.EndPointDisconnected(endPoint);
                    monitor.Stop(endPoint);

                    lock (this._endPointMonitorLock)
                    {
                        // One monitor can be shared by several endpoints on the same address. It
                        // is dropped and disposed only after its last Stop leaves it not running.
                        if (monitor.IsRunning() == false)
                        {
                            this.EndPointMonitorMap.Remove(endPoint.Address);
                            this.EndPointMonitors.Remove(monitor);
                            monitor.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the number of endpoints the job manager should use has already been reached.
        /// </summary>
        /// <returns>True if maximum number of active endpoints has been reached, false otherwise.</returns>
        protected virtual bool ReachedMaxActiveEndPoints()
        {
            bool result;
            lock (this._activeEndPointLock)
            {
                result = this._activeEndPoints.Count >= this._maxActiveEndPoints;
            }

            return result;
        }

        /// <summary>
        /// Creates an end point monitor with the given end point.
        /// </summary>
        /// <param name="endPoint">The end point to be monitored.</param>
        /// <returns>An IEndPointMonitor interface.</returns>
        protected IEndPointMonitor<IEvent> CreateEndPointMonitor(IEndPoint<IEvent> endPoint)
        {
            Validator.ThrowIfNull(endPoint, "endPoint");

            IEndPointMonitor<IEvent> monitor;

            // No monitor is created when the setting is off or when a subclass returns null from
            // InternalCreateEndPointMonitor. The lookup, the creation and the registration take
            // the lock as one step, so two waits on one address share one monitor.
            lock (this._endPointMonitorLock)
            {
                monitor = this.GetExistingEndPointMonitor(endPoint);
                if ((monitor == null) && AppSettings.EnableEndPointMonitor)
                {
                    monitor = this.InternalCreateEndPointMonitor(endPoint);
                    if (monitor != null)
                    {
                        // Keyed by address, so later endpoints with the same address reuse this
                        // monitor.
                        this.EndPointMonitorMap[endPoint.Address] = monitor;
                        this.EndPointMonitors.Add(monitor);
                    }
                }

                if ((monitor != null) && !this.MonitoredEndPoints.Contains(endPoint))
                {
                    this.MonitoredEndPoints.Add(endPoint);
                }
            }

            return monitor;
        }

        /// <summary>
        /// Retrieves an endpoint monitor for the given endpoint. If it does not exist,
        /// then return null.
        /// </summary>
        /// <param name="endPoint">The endpoint to be monitored.</param>
        /// <returns>An exisiting IEndPointMonitor or null.</returns>
        protected IEndPointMonitor<IEvent> GetExistingEndPointMonitor(IEndPoint<IEvent> endPoint)
        {
            IEndPointMonitor<IEvent> monitor = null;
            lock (this._endPointMonitorLock)
            {
                // An endpoint with a null or empty address never gets an existing monitor.
                if (!string.IsNullOrEmpty(endPoint.Address))
                {
                    this.EndPointMonitorMap.TryGetValue(endPoint.Address, out monitor);
                }
            }

            return monitor;
        }

        /// <summary>
        /// Creates an end point monitor with the given end point.
        /// </summary>
        /// <param name="endPoint">The end point to be monitored.</param>
        /// <returns>An IEndPointMonitor interface.</returns>
        protected virtual IEndPointMonitor<IEvent> InternalCreateEndPointMonitor(IEndPoint<IEvent> endPoint)
        {
            // By default there is no monitoring. Subclasses override this to supply a monitor.
            return null;
        }

        /// <summary>
        /// Disposes the managed resources held by this class.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Only the monitors are disposed. The active endpoints are neither disconnected nor
            // removed here.
            foreach (IEndPointMonitor<IEvent> monitor in this.EndPointMonitors)
            {
                monitor.Dispose();
            }
        }

        /// <summary>
        /// Determines if address is already active.
        /// </summary>
        /// <param name="address">The address to check.</param>
        /// <returns>A bool.</returns>
        protected bool AddressAlreadyActive(string address)
        {
            bool found = false;

            // With the restriction off, or with an empty address, this always returns false.
            if (!string.IsNullOrEmpty(address) && this._restrictToOneActivePerAddress)
            {
                lock (this._activeEndPointLock)
                {
                    // Addresses are compared ordinally and ignore case, unlike the monitor map,
                    // whose default comparer is case-sensitive.
                    if (this._activeEndPoints.Any(activeEndPoint => string.Compare(address, activeEndPoint.Address, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }
        #endregion
    }
}
