/*
 * Base for settings tied to one print queue of a specific type. The queue is checked for null once
 * and then kept for the object's life, while derived classes decide how Show presents the
 * settings.
 */
namespace IXVEVO.Models.Print
{
    using Core;
    using Interfaces;

    /// <exception cref="System.ArgumentNullException">queue</exception>
    /// <seealso cref="IXVEVO.Models.Print.Interfaces.IQueueSettings{TObject}" />
    public abstract class QueueSettings<TObject> : IQueueSettings<TObject> where TObject : IPrintQueue
    {
        private readonly TObject _queue;

        protected QueueSettings(TObject queue)
        {
            Validator.ThrowIfNull(queue, nameof(queue));

            _queue = queue;
        }

        /// <summary>
        /// Returns the typed queue as IPrintQueue, a conversion the generic constraint on TObject
        /// guarantees.
        /// </summary>
        public IPrintQueue Queue
        {
            get
            {
                return _queue;
            }
        }

        public abstract bool Show();
    }
}
