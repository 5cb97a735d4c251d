using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Wraps an object that provides key/vaue data, intended to be used as an intermediatary between something like
    /// a RegKey and a RegValue.  For example: DataStore wrapping a Registry Key can give us access to RegValues via calls to
    /// GetValue().  ReKey also provides us the ability to access sub keys and creates DataStores(read-only Registry Keys) for
    /// those.  RegValue returned by the subkeys are again stored in a DataStore....
    /// </summary>
    /// <typeparam name="TObject">Generic object that must support IValue interface.</typeparam>
    public class DataStore<TObject> : IDataStore<TObject>
        where TObject : IValue
    {
        // ===========================================================        
        // Private Attributes
        // ===========================================================
        private readonly TObject _valueObject;

        // ===========================================================
        // Constructor's
        // ===========================================================
        /// <summary>
        /// Constructor where we will create an IDataStore for a valueObject that supplies key/value access to data.
        /// </summary>
        /// <param name="valueObject">Provideds key/value access to some given data.</param>
        public DataStore(TObject valueObject)
        {
            // A value-type TObject boxes to non-null, so this check only takes effect for
            // reference types. The wrapped object is not disposed by this class.
            Validator.ThrowIfNull(valueObject, "valueObject");

            _valueObject = valueObject;
        }

        // ===========================================================
        // public methods
        // ===========================================================

        /// <summary>
        /// Gets a unicode string from the underlying value object (such as Registry Key)
        /// </summary>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unicode string.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string valueName, out string value)
        {
            // Only null is rejected here. Empty or unknown names pass through, and the wrapped
            // object decides the result and the out value.
            Validator.ThrowIfNull(valueName, "valueName");
            return _valueObject.GetValue(valueName, out value);
        }

        /// <summary>
        /// Gets a numeric value from the underlying value object (such as Registry Key)
        /// </summary>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unsigned long int.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string valueName, out uint value)
        {
            // Same rule as the string overload: the name is checked only for null before the call.
            Validator.ThrowIfNull(valueName, "valueName");
            return _valueObject.GetValue(valueName, out value);
        }

        /// <summary>
        /// Gets a unicode string from the underlying value object (such as Registry Key)
        /// </summary>
        /// <param name="keyName">Key name from which to read</param>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unicode string.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string keyName, string valueName, out string value)
        {
            // Both names are checked before the call, so the wrapped object never sees a null key
            // or value name.
            Validator.ThrowIfNull(keyName, "keyName");
            Validator.ThrowIfNull(valueName, "valueName");
            return _valueObject.GetValue(keyName, valueName, out value);
        }

        /// <summary>
        /// Gets a numeric value from the underlying value object (such as Registry Key)
        /// </summary>
        /// <param name="keyName">Key name from which to read</param>
        /// <param name="valueName">Value name to read.</param>
        /// <param name="value">Reg value to read, as unsigned long int.</param>
        /// <returns>true if found</returns>
        public bool GetValue(string keyName, string valueName, out uint value)
        {
            // Unlike DisposableDataStore, there is no locking here. Concurrent calls reach the
            // wrapped object directly.
            Validator.ThrowIfNull(keyName, "keyName");
            Validator.ThrowIfNull(valueName, "valueName");
            return _valueObject.GetValue(keyName, valueName, out value);
        }
    }
}
