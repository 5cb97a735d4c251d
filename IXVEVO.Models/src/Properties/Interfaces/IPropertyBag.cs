namespace IXVEVO.Models.Properties.Interfaces
{
    /// <summary>
    ///  IPropertyBag used as data dictionary for options / generic small datasets between Epm processes
    /// </summary>
    public interface IPropertyBag
    {
        /// <summary>
        /// Number of entries currently in the bag.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds the property, or if already exists throws
        /// </summary>
        /// <param name="key">The key of the property</param>
        /// <param name="value">the value of of the property</param>
        void Add(string key, object value);

        /// <summary>
        /// Looks up a property value by its string key.
        /// </summary>
        object GetValue(string key);

        void Remove(string key);
    }
}
