using System;

using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Wraps and object that provides key/vaue data, intended to be used as an intermediatary between something like
    /// a RegKey and a RegValue.  For example: DataStore wrapping a Registry Key can give us access to RegValues via calls to
    /// GetValue().  ReKey also provides us the ability to access sub keys and creates DataStores(read-only Registry Keys) for
    /// those.  RegValue returned by the subkeys are again stored in a DataStore....
    /// </summary>
    /// <typeparam name="TObject">Generic object that must supportIValue interface and Dispose.</typeparam>
    public class DisposableDataStore<TObject> : IDisposableDataStore<TObject>
        where TObject : IDisposableValue
    {
        // ===========================================================        
        // Private Attributes
        // ===========================================================
        private readonly Object _lockObj;
        /// <summary>
        /// The store owns this object and disposes it when Dispose() is called.
        /// </summary>
        private readonly TObject _valueObject;

        // ===========================================================      
        // Protected Properties
        // ===========================================================
        /// <summary>
        /// gets a value indicating whether the object has be disposed
        /// </summary>
        protected bool Disposed { get; private set; }

        // ===========================================================
        // Constructor's
        // ===========================================================
        /// <summary>
        /// Constructs a disposable datastore wrapping the caller provided IDisposableValue so that all value retrievals
        /// made through this Object are exclusive (locked using DisposableDataStore object), so there will be no collisions
        /// when accessing this valueObject from multi-threaded applications (using this object instead).
        /// </summary>
        /// <param name="valueObject">Thread safe, dispose() enabled object.</param>
        public DisposableDataStore(TObject valueObject)
        {
            Validator.ThrowIfNull(valueObject, "valueObject");

            // One lock serializes every read and the dispose sequence. A read that has entered the
            // lock finishes before disposal can run.
            _lockObj = new object();
            _valueObject = valueObject;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DisposableDataStore()
        {
            // The finalizer passes false, so the wrapped object is not disposed from here, and
            // only the flag is set.
            Dispose(false);
        }

        // ===========================================================
        // public methods
        // ===========================================================
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The wrapped object has already been disposed, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets a unicode string value from the underlying value object (such as Registry Key).
        /// Access is locked for thread safety.
        /// </summary>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unicode string.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string valueName, out string value)
        {
            // The result is captured inside the lock and returned after the lock is released.
            bool getSucceeded;

            // retrieve value object
            lock (_lockObj)
            {
                // A null name throws inside the lock. The lock statement still releases it.
                Validator.ThrowIfNull(valueName, "valueName");

                // Get the value desired
                getSucceeded = _valueObject.GetValue(valueName, out value);
            }

            // Return retrieved object
            return getSucceeded;
        }

        /// <summary>
        /// Gets an unsigned long int value from the underlying value object (such as Registry Key).  
        /// Access is locked for thread safety.
        /// </summary>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unsigned long int.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string valueName, out uint value)
        {
            // Same pattern as the string read: capture under the lock, return after it.
            bool getSucceeded;

            // retrieve value object
            lock (_lockObj)
            {
                // This validation runs while the lock is held.
                Validator.ThrowIfNull(valueName, "valueName");

                // Get the value desired
                getSucceeded = _valueObject.GetValue(valueName, out value);
            }

            // Return retrieved object
            return getSucceeded;
        }

        /// <summary>
        /// Gets a unicode string value from the underlying value object (such as Registry Key).  
        /// Access is locked for thread safety.
        /// </summary>
        /// <param name="keyName">Key name from which to read</param>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unicode string.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string keyName, string valueName, out string value)
        {
            // Same locking pattern for the two-level lookup.
            bool getSucceeded;

            // retrieve value object
            lock (_lockObj)
            {
                // Both names are checked under the lock before the wrapped object is called.
                Validator.ThrowIfNull(keyName, "keyName");
                Validator.ThrowIfNull(valueName, "valueName");

                // Get the value desired
                getSucceeded = _valueObject.GetValue(keyName, valueName, out value);
            }

            // Return retrieved object
            return getSucceeded;
        }

        /// <summary>
        /// Gets an unsigned long int value from the underlying value object (such as Registry Key).  
        /// Access is locked for thread safety.
        /// </summary>
        /// <param name="keyName">Key name from which to read</param>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unsigned long int.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string keyName, string valueName, out uint value)
        {
            // Same locking pattern for the numeric two-level lookup.
            bool getSucceeded;

            // retrieve value object
            lock (_lockObj)
            {
                // Both names are checked under the lock before the wrapped object is called.
                Validator.ThrowIfNull(keyName, "keyName");
                Validator.ThrowIfNull(valueName, "valueName");

                // Get the value desired
                getSucceeded = _valueObject.GetValue(keyName, valueName, out value);
            }

            // Return retrieved object
            return getSucceeded;
        }
        // ===========================================================
        // protected methods
        // ===========================================================

        /// <summary>
        /// Derivied class to implemente Dispose
        /// </summary>
        /// <param name="disposing"><b>true</b> if disposing, <b>false</b>
        /// otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns early, so the wrapped object is disposed at most once
            // through this path.
            if (this.Disposed)
            {
                return;
            }

            // Takes the same lock as the reads, so disposal waits for a read that is in progress.
            lock (_lockObj)
            {
                if (disposing)
                {
                    // This runs only from Dispose(). On the finalizer path, the wrapped object is
                    // left to its own finalization.
                    _valueObject.Dispose();
                }

                // Set Disposed flag
                this.Disposed = true;
            }
        }
    }
}
