namespace IXVEVO.Models.DeliveryAndStatus.Interfaces
{
    /// <summary>
    /// Public class encapsulating all ContentJob static constants.
    /// </summary>
    public class ContentJobConstants
    {
        /// <summary>
        /// HTTP status code
        /// </summary>
        public const string STATUS_CODE = "StatusCode";

        /// <summary>
        /// HTTP status string
        /// </summary>
        public const string STATUS_STRING = "StatusString";
    }
}
