namespace IXVEVO.Models.Properties
{
    using Interfaces;
    using System.Collections.Concurrent;

    /// <summary>
    /// PropertyBag that contains a set of values.
    /// </summary>
    public class PropertyBag : IPropertyBag
    {
        /// <summary>
        /// The property bag
        /// </summary>
        private ConcurrentDictionary<string, object> _propertyBag;

        /// <summary>
        /// Gets the number of properties in the bag.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            // Gives the count at the moment of the call; concurrent adds and removes can change it
            // right away.
            get
            {
                return _propertyBag.Count;
            }
        }

        /// <summary>
        /// Gets the <see cref="object"/> with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public object this[string key]
        {
            // Read-only indexer; a missing key gives null instead of throwing.
            get
            {
                return GetValue(key);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBag"/> class.
        /// </summary>
        public PropertyBag()
        {
            // Initialize the Bag
            _propertyBag = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Adds the specified key value pair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, object value)
        {
            // Add the key value pair
            _propertyBag[key] = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public object GetValue(string key)
        {
            // A stored null and a missing key both come back as null, so callers cannot tell them
            // apart.
            object obj;
            // Trt to get the value from the bag
            _propertyBag.TryGetValue(key, out obj);

            // Return the object
            return obj;
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(string key)
        {
            // Removing a missing key does nothing and does not throw.
            object obj = null;
            // Try to remove the key from the bag
            _propertyBag.TryRemove(key, out obj);
        }
    }
}
