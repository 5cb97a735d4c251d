namespace IXVEVO.Models.Events
{
    using Core;
    using Core.Interfaces;
    using Interfaces;

    /// <summary>
    /// XML status event
    /// </summary>
    public class XMLStatusEvent : IEvent
    {
        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public object Source { get; protected set; }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <value>
        /// The XML.
        /// </value>
        public string XML { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLStatusEvent"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="xml">The XML.</param>
        public XMLStatusEvent(object source, string xml)
        {
            // Source is required, but null XML is allowed and becomes an empty string.
            Validator.ThrowIfNull(source, nameof(source));

            // Source and XML can only be set from this class or a derived one after construction.
            Source = source;
            // Storing empty instead of null lets parsers read XML without a null check.
            XML = xml == null ? string.Empty : xml;
        }
    }
}
