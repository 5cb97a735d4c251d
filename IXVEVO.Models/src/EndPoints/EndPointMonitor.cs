namespace IXVEVO.Models.EndPoints
{
    using IXVEVO.Models.Core;
    using IXVEVO.Models.EndPoints.Interfaces;
    using IXVEVO.Models.Events;
    using IXVEVO.Models.Events.Interfaces;
    using IXVEVO.Models.Observe;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Abstract Endpoint monitor
    /// </summary>
    /// <seealso cref="IXVEVO.Models.Observe.Observable{IEvent}" />
    /// <seealso cref="IXVEVO.Models.EndPoints.Interfaces.IEndPointMonitor{IEvent}" />
    public abstract class EndPointMonitor : Observable<IEvent>, IEndPointMonitor<IEvent>
    {
        /// <summary>
        /// The default update interval seconds
        /// </summary>
        protected const uint DEFAULT_UPDATE_INTERVAL_SECONDS = 30;
        /// <summary>
        /// The end point connected update interval seconds
        /// </summary>
        protected const uint END_POINT_CONNECTED_UPDATE_INTERVAL_SECONDS = 20;

        /// <summary>
        /// The keep alive
        /// </summary>
        private KeepAlive _keepAlive = new KeepAlive();
        /// <summary>
        /// The end point map
        /// </summary>
        private Dictionary<IEndPoint<IEvent>, KeepAlive> _endPointMap = new Dictionary<IEndPoint<IEvent>, KeepAlive>();
        /// <summary>
        /// The lock
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// The disposed
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The paused
        /// </summary>
        protected bool _paused;

        /// <summary>
        /// Sets the update interval.
        /// </summary>
        /// <param name="updateInterval">The update interval.</param>
        /// <returns></returns>
        public abstract uint SetUpdateInterval(uint updateInterval);

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointMonitor"/> class.
        /// </summary>
        /// <param name="updateInterval">The update interval.</param>
        protected EndPointMonitor(uint updateInterval = DEFAULT_UPDATE_INTERVAL_SECONDS)
        {
            // The interval is only stored here; the connected and disconnected handlers change it
            // later through the derived SetUpdateInterval.
            UpdateIntervalInSeconds = updateInterval;
        }

        /// <summary>
        /// Internals the start asynchronous.
        /// </summary>
        /// <returns></returns>
        protected abstract Task<bool> InternalStartAsync();

        /// <summary>
        /// Gets or sets the status message key.
        /// </summary>
        /// <value>
        /// The status message key.
        /// </value>
        protected string StatusMessageKey { get; set; }

        /// <summary>
        /// Gets or sets the update interval in seconds.
        /// </summary>
        /// <value>
        /// The update interval in seconds.
        /// </value>
        protected uint UpdateIntervalInSeconds { get; set; }

        /// <summary>
        /// Gets or sets the last monitor event.
        /// </summary>
        /// <value>
        /// The last monitor event.
        /// </value>
        protected EndPointMonitorEvent LastMonitorEvent { get; set; }

        /// <summary>
        /// Gets or sets the device name key.
        /// </summary>
        /// <value>
        /// The device name key.
        /// </value>
        protected string DeviceNameKey { get; set; }

        /// <summary>
        /// Start monitoring
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        public async Task StartAsync(IEndPoint<IEvent> endPoint)
        {
            // Validate the input
            Validator.ThrowIfNull(endPoint, nameof(endPoint));

            // With the setting off, StartAsync neither subscribes nor counts the end point, so a
            // later Stop finds nothing in the map and does not stop the monitor.
            if (AppSettings.EnableEndPointMonitor)
            {
                // Turn the generic type back to our implementation type
                EndPoint physicalEndPoint = endPoint as EndPoint;

                // An end point that is not the concrete EndPoint type is still reference counted
                // below, but it is neither subscribed nor sent the last event.
                if (physicalEndPoint != null)
                {
                    // If there is no last monitor event because the monitor has not stared
                    if (LastMonitorEvent == null)
                    {
                        //     In this case we will initialize the monitor event to
                        // Interrogating empty
                        LastMonitorEvent = new EndPointMonitorEvent(PhysicalEndPointState.Interrogating, this, string.Empty);
                    }

                    // Register ourselfs with the end point so we can be informed of updates
                    Subscribe(physicalEndPoint);

                    // If we have a last monitor event. This could happen in the case
                    // that the monitor has already been started and has events.
                    if (LastMonitorEvent != null)
                    {
                        // Inform the specific end point of the status.
                        //     From a timing perspective this is to give the end point something
                        // to send while the monitor starts up. The case that will be the norm,
                        // is when the end point is starting while the monitor is running. For instance
                        // The HTTP interface could be connecting while the XEROX monitor is running.
                        physicalEndPoint.OnNext(LastMonitorEvent, this);
                    }
                }
                // Reference count the end point
                if (IncrementReferenceCount(endPoint) == 1)
                {
                    // This is the first end point registered such that the monitor
                    // is starting up.
                    //     Call the specific monitor to start monitoring the end point
                    if (!await InternalStartAsync())
                    {
                        // There was a problem starting up the derived monitor,
                        // so reverse the end point reference counting
                        DecrementReferenceCount(endPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Stop monitoring
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        public void Stop(IEndPoint<IEvent> endPoint)
        {
            // Validate the input
            Validator.ThrowIfNull(endPoint, nameof(endPoint));

            // Turn the generic type back to our implementation type
            EndPoint physicalEndPoint = endPoint as EndPoint;

            // Unsubscribing happens before the count drops, so a stopped end point gets no further
            // events even while other end points keep the monitor running.
            if (physicalEndPoint != null)
            {
                // Unsubscribe ourselfs from the monitor
                Unsubscribe(physicalEndPoint);
            }

            // Dereference the end point for the reference count
            if (DecrementReferenceCount(endPoint))
            {
                // The count is checked and the monitor stopped under the count's lock, so an end
                // point starting meanwhile is either counted first or starts the monitor afresh.
                lock (_lock)
                {
                    // If the reference count reaches zero, stop the monitor
                    if (!_keepAlive.KeepObjectAlive)
                    {
                        // Stop monitoring
                        InternalStopMonitor();

                        // Clearing the last event makes the next first StartAsync seed a fresh
                        // Interrogating event instead of replaying a stale state.
                        LastMonitorEvent = null;
                    }
                }
            }
        }

        /// <summary>
        /// Internals the stop monitor.
        /// </summary>
        protected abstract void InternalStopMonitor();

        /// <summary>
        /// Determines whether the monitor is running.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the monitor is running; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsRunning()
        {
            // Running means at least one distinct end point is registered; the count rises once
            // per end point, never per repeated StartAsync call.
            return _keepAlive.KeepObjectAlive;
        }

        /// <summary>
        /// Pauses the monitor.
        /// </summary>
        /// <param name="pause">if set to <c>true</c> [pause].</param>
        public virtual void PauseMonitor(bool pause)
        {
            // Only the flag is stored; derived monitors have to read _paused themselves for a
            // pause to take effect.
            _paused = pause;
        }

        /// <summary>
        /// Signals the listeners if the end point is connected.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        public virtual void EndPointConnected(IEndPoint<IEvent> endPoint)
        {
            // The end point is checked for null only; the interval change applies to the whole
            // monitor, not just this end point.
            Validator.ThrowIfNull(endPoint, nameof(endPoint));

            // While an end point is connected, polling runs every 20 seconds instead of the
            // default 30.
            SetUpdateInterval(END_POINT_CONNECTED_UPDATE_INTERVAL_SECONDS);
        }

        /// <summary>
        /// Signals the listeners that the end point is disconnected.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        public virtual void EndPointDisconnected(IEndPoint<IEvent> endPoint)
        {
            Validator.ThrowIfNull(endPoint, nameof(endPoint));

            // Any single disconnect puts the interval back to 30 seconds, even when other end
            // points are still connected.
            SetUpdateInterval(DEFAULT_UPDATE_INTERVAL_SECONDS);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs the managed and unmanaged cleanup hooks once; the _disposed flag
            // makes repeated calls do nothing.
            Dispose(true);
            // Suppressing finalization only matters when a derived class adds a finalizer that
            // calls Dispose(false).
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>Derived classes should not override this method but override the
        /// DisposeManagedResources and/or DisposeUnmanagedResources methods as necessary.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against running the cleanup hooks twice.
            if (!_disposed)
            {
                // When called with false, only unmanaged cleanup runs, because managed objects may
                // already be gone.
                if (disposing)
                {
                    // Dispose of managed resources
                    DisposeManagedResources();
                }

                // Call the Unmanaged resource dispose method
                DisposeUnmanagedResources();

                // The flag is set only after both hooks return, so an exception in a hook lets a
                // later Dispose call try again.
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
        }

        /// <summary>
        /// Dispose unmanaged resources.
        /// </summary>
        protected virtual void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// Notify listeners with a NextEvent.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="statusXml">The status XML.</param>
        protected virtual void NotifyEndPoints(PhysicalEndPointState state, string statusXml = null)
        {
            // Record the last state & notify end points.
            NotifyOnNext(
                LastMonitorEvent = new EndPointMonitorEvent(
                    state, this, statusXml, StatusMessageKey, DeviceNameKey));
        }

        /// <summary>
        /// Increments the reference count.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        private long IncrementReferenceCount(IEndPoint<IEvent> endPoint)
        {
            // The map and the monitor-wide count change together under one lock so concurrent
            // Start and Stop calls keep them in step. Only the call that adds the end point gets
            // the new count; an end point already counted gets 0.
            long count = 0;
            lock (_lock)
            {
                // Attempt to find the end point
                KeepAlive keepAlive = null;
                // If the end point is not found
                if (!_endPointMap.TryGetValue(endPoint, out keepAlive))
                {
                    // Create a new keep alive the end point
                    keepAlive = new KeepAlive();

                    // Add the end point to the end point map
                    _endPointMap[endPoint] = keepAlive;

                    // Increment the end point
                    keepAlive.IncrementKeepAlive();

                    // Increment the monitor
                    count = _keepAlive.IncrementKeepAlive();
                }
            }

            // Return the reference count
            return count;
        }

        /// <summary>
        /// Decrements the reference count.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        private bool DecrementReferenceCount(IEndPoint<IEvent> endPoint)
        {
            // Initialize the return value
            bool ret = false;

            // Uses the same lock as the increment, so removing an end point and dropping the
            // monitor count happen as one step.
            lock (_lock)
            {
                // Attempt to find the end point
                KeepAlive keepAlive = null;
                // If the end point is found
                if (_endPointMap.TryGetValue(endPoint, out keepAlive))
                {
                    // If the end point is about to die
                    if (keepAlive.DecrementKeepAlive() == 0)
                    {
                        // Remove the end point from the end point tracking map
                        _endPointMap.Remove(endPoint);

                        // Decrement the end point monitor
                        _keepAlive.DecrementKeepAlive();

                        // True only when this end point's entry was removed; an unknown end point
                        // gives false, so Stop leaves the monitor running.
                        ret = true;
                    }
                }
            }

            // Return the return value
            return ret;
        }
    }
}
