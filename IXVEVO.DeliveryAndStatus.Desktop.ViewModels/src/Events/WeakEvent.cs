namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Models.Core;

    /// <summary>Represents a weakly referenced event.
    ///
    /// The purpose of this code is to create a wrapper around the .NET event model
    /// which allows weak references to the event handlers supporting application
    /// cleanup.  As such, no reference counters are provided on add/remove operations
    /// and the last added handler is first to be notified, similar to how the .NET framework
    /// behaves.
    ///
    /// In the case of the event handler, the pattern of DirectedEventHandler is used
    /// to create a closure around the event callback while placing the object target
    /// of the callback as another weak reference.</summary>
    /// <typeparam name="T">Type of arguments used by the event.</typeparam>
    public sealed class WeakEvent<T>
        where T : EventArgs
    {
        /// <summary>
        /// Size of the allocated weak ref list on first add event.
        /// </summary>
        private const short INITIAL_CAPACITY_LIST_SIZE = 2;

        /// <summary>
        ///  The placed list of weak references which represent the subscribed events.
        /// </summary>
        private List<WeakReference> _eventHandlers;

        /// <summary>Adds the handler.</summary>
        /// <param name="directedEventHandler"></param>
        public void AddHandler(DirectedEventHandler<T> directedEventHandler)
        {
            Validator.ThrowIfNull(directedEventHandler, "directedEventHandler");
            // The list is created on first use, so an event nobody subscribes to allocates
            // nothing.
            AddHandler(ref _eventHandlers, directedEventHandler, INITIAL_CAPACITY_LIST_SIZE);
        }

        /// <summary>Removes the handler.</summary>
        /// <param name="directedEventHandler"></param>
        public void RemoveHandler(DirectedEventHandler<T> directedEventHandler)
        {
            Validator.ThrowIfNull(directedEventHandler, "directedEventHandler");
            RemoveHandler(_eventHandlers, directedEventHandler);
        }

        /// <summary>Raises the event.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        public void RaiseEvent(object sender, T eventArgs)
        {
            Validator.ThrowIfNull(sender, "sender");
            Validator.ThrowIfNull(eventArgs, "eventArgs");
            CallHandlers(sender, _eventHandlers, eventArgs);
        }

        #region Private Helpers

        /// <summary>Adds the handler.</summary>
        /// <param name="handlers">The handlers.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="initialCapacity">The initial capacity.</param>
        private static void AddHandler(ref List<WeakReference> handlers, DirectedEventHandler<T> handler, int initialCapacity)
        {
            if (handlers == null)
            {
                handlers = initialCapacity > 0 ? new List<WeakReference>(initialCapacity) : new List<WeakReference>();
            }

            // Only a weak reference to the wrapper is stored, so the subscriber must keep its
            // DirectedEventHandler alive or the handler will be dropped.
            handlers.Add(new WeakReference(handler));
        }

        /// <summary>Removes the handler.</summary>
        /// <param name="handlers">The handlers.</param>
        /// <param name="handler">The handler.</param>
        private static void RemoveHandler(List<WeakReference> handlers, DirectedEventHandler<T> handler)
        {
            if (handlers == null)
            {
                return;
            }

            // Walking backwards keeps the indexes valid while removing. Dead entries are pruned
            // here as well, and every entry for the same wrapper instance is removed.
            for (int i = handlers.Count - 1; i >= 0; --i)
            {
                WeakReference weakReference = handlers[i];
                var h = weakReference.Target as DirectedEventHandler<T>;
                if (h == null || h == handler)
                {
                    handlers.RemoveAt(i);
                }
            }
        }

        /// <summary>Calls the handlers.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="handlers">The handlers.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void CallHandlers(object sender, List<WeakReference> handlers, T eventArgs)
        {
            if (handlers != null)
            {
                // Make a copy of handlers in case any is disposed during the operation. Will allocate a small array.
                var callees = new DirectedEventHandler<T>[handlers.Count];
                int count = 0;

                // Goes backwards, so newly gets fired first. We do not need to skip subscribers that might have been added while we are firing.
                // Harvest eventHandler delegates to make sure we do not process on disposed of eventHandlers
                count = CleanupOldHandlers(handlers, callees, count);

                // Fire the live references
                for (int i = 0; i < count; ++i)
                {
                    // Handlers run from the snapshot, so subscriptions added or removed during the
                    // callbacks do not affect this raise.
                    CallHandler(sender, callees[i], eventArgs);
                }
            }
        }

        /// <summary>Calls the specific notification handler.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventHandler">The eventHandler.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void CallHandler(object sender, DirectedEventHandler<T> eventHandler, T eventArgs)
        {
            if (eventHandler != null)
            {
                eventHandler.OnEvent(sender, eventArgs);
            }
        }

        /// <summary>Cleanups the old eventHandlers.</summary>
        /// <param name="handlers">The eventHandlers.</param>
        /// <param name="callees">The callees.</param>
        /// <param name="count">The count.</param>
        private static int CleanupOldHandlers(List<WeakReference> handlers, DirectedEventHandler<T>[] callees, int count)
        {
            for (int i = handlers.Count - 1; i >= 0; --i)
            {
                WeakReference weakReference = handlers[i];
                var h = weakReference.Target as DirectedEventHandler<T>;
                // The Target is read twice here; the value saved in h is what gets stored, and
                // CallHandler skips it if it is null.
                if (weakReference.Target == null)
                {
                    // Clean up old eventHandlers.
                    handlers.RemoveAt(i);
                }
                else
                {
                    callees[count] = h;
                    ++count;
                }
            }

            return count;
        }
        #endregion
    }
}
