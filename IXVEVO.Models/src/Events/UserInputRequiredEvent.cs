namespace IXVEVO.Models.Events
{
    using Core;
    using Core.Interfaces;
    using IXVEVO.Models.EndPoints;
    using IXVEVO.Models.EndPoints.Interfaces;
    using Interfaces;

    /// <summary>
    /// UserInputRequiredEvent
    /// </summary>
    /// <seealso cref="IXVEVO.Models.Events.Interfaces.IEvent" />
    public class UserInputRequiredEvent : IEvent
    {
        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public object Source { get; protected set; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public object Credentials { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInputRequiredEvent"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="creds">The creds.</param>
        public UserInputRequiredEvent(object source, object creds)
        {
            // Both arguments are required; a credential request with no credentials object throws
            // ArgumentNullException before the event exists.
            Validator.ThrowIfNull(source, nameof(source));
            // Credentials is typed as object, so listeners must cast it to the type the source
            // used.
            Validator.ThrowIfNull(creds, nameof(creds));

            // Both values can only be set from this class or a derived one after construction.
            Source = source;
            // The same credentials object is kept, not a copy.
            Credentials = creds;
        }
    }
}
