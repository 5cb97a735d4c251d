namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    using System;
    using IXVEVO.Models.Core;

    /// <summary>Class used by the WeakEvent to place the target object in the delegates closure.</summary>
    /// <typeparam name="T">Type of arguments used by the owners event.</typeparam>
    public class DirectedEventHandler<T>
        where T : EventArgs
    {
        /// <summary>
        /// Event handler field.
        /// </summary>
        private readonly EventHandler<T> _handler;

        /// <summary>
        /// Weak reference to event lifetime object field.
        /// </summary>
        private readonly WeakReference _eventLifetimeObject;

        /// <summary>Initializes a new instance of the <see cref="DirectedEventHandler{T}"/> class.</summary>
        /// <param name="eventHandler">The handler which will be register with the WeakEvent.</param>
        /// <param name="eventLifetimeObject">The target object for the handler.</param>
        public DirectedEventHandler(EventHandler<T> eventHandler, object eventLifetimeObject)
        {
            // The handler is held strongly, so it lives as long as this wrapper, while the
            // lifetime object is held weakly.
            Validator.ThrowIfNull(eventHandler, "handler");
            Validator.ThrowIfNull(eventLifetimeObject, "eventLifetimeObject");
            _handler = eventHandler;
            _eventLifetimeObject = new WeakReference(eventLifetimeObject);
        }

        /// <summary>Raises the on event.</summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventArg">The event argument.</param>
        public void OnEvent(object sender, T eventArg)
        {
            // The handler runs only while the lifetime object is still alive; after it has been
            // collected, events are silently dropped.
            if (_eventLifetimeObject.IsAlive)
            {
                GC.KeepAlive(_eventLifetimeObject);
                _handler(sender, eventArg);
            }
        }
    }
}
