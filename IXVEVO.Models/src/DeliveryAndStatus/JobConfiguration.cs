using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using System;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// JobConfiguration class definition
    /// </summary>
    public class JobConfiguration : IJobConfiguration
    {
        /// <summary>
        /// Uuid of the job
        /// </summary>
        public Guid Uuid { get; set; }

        /// <summary>
        /// MIME type for the job
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Name of the job type
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// Path to the jobs folder
        /// </summary>
        public string ContentFolder { get; set; }

        /// <summary>
        /// Path to the source file for the job
        /// </summary>
        public string SourceFile { get; set; }

        /// <summary>
        /// Path to the destination file for the job
        /// </summary>
        public string DestFile { get; set; }

        /// <summary>
        /// Number of pages in the source file
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Path to the job ticket for the document
        /// </summary>
        public string JobTicketFile { get; set; }

        /// <summary>
        /// Path to the job config file
        /// </summary>
        public string JobConfigFile { get; set; }
    }
}
