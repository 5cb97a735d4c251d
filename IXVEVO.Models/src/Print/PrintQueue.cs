/*
 * Base for a print queue that holds a fixed name, its driver object and two flags. Derived classes
 * supply the data store and may mark the queue static.
 */
namespace IXVEVO.Models.Print
{
    using Core;
    using Core.Interfaces;
    using Interfaces;

    /// <seealso cref="IXVEVO.Models.Print.Interfaces.IPrintQueue" />
    public abstract class PrintQueue : IPrintQueue
    {
        private readonly string _name;
        private bool _isCurrent;
        private bool _isStatic;

        protected PrintQueue(string name, bool isCurrent, IPrintObject driver)
        {
            Validator.ThrowIfNullOrEmpty(name, nameof(name));
            Validator.ThrowIfNull(driver, nameof(driver));

            _name = name;
            _isCurrent = isCurrent;
            // A new queue is never static; only a derived class can change this through the
            // protected setter.
            _isStatic = false;

            PrinterDriver = driver;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Unlike the name and driver, whether the queue is current can be changed by any caller
        /// after construction.
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                return _isCurrent;
            }
            set
            {
                _isCurrent = value;
            }
        }
        public bool IsStatic
        {
            get
            {
                return _isStatic;
            }
            protected set
            {
                _isStatic = value;
            }
        }
        public IPrintObject PrinterDriver { get; private set; }

        /// <summary>
        /// Each derived queue decides how its settings data store is created.
        /// </summary>
        public abstract IDisposableDataStore<IDisposableValue> GetDataStore();
    }
}
