namespace IXVEVO.Models.EndPoints
{
    using Interfaces;

    /// <summary>
    /// Implementation of IEndPointStatus.
    /// </summary>
    public class EndPointStatus : IEndPointStatus
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public EndPointState State { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the condition.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public EndPointCondition Condition { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the bytes.
        /// </summary>
        /// <value>
        /// The bytes.
        /// </value>
        public uint Bytes { get; set; }

        /// <summary>
        /// Gets or sets the detailed status XML.
        /// </summary>
        /// <value>
        /// The detailed status XML.
        /// </value>
        public string DetailedStatusXML { get; set; }
    }
}
