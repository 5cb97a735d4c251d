/*
 * Builds a fixed snapshot of one content job for its view. CreateJobData takes identity, name,
 * page count and folder from the job's configuration, and service type, destination, bytes sent
 * and paused state from its delivery. Creation time, size and status XML come from the job itself,
 * and state and progress are taken as the caller passes them. The static Uri fields are shared,
 * read-only values set once when the type is first used.
 */
using System;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Delivery;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// A snapshot of a job for its view: read from the job's configuration and delivery, with the
    /// state and progress the caller gives.
    /// </summary>
    public class JobData : IJobData
    {
        public static readonly Uri OnDemandWebsiteUri = new Uri("https://www.cloudservice.example");
        public static readonly Uri OnDemandHelptUri = new Uri("http://www.vendor.example/support/JetAdvantage");
        /// <summary>
        /// Built from delivery constants when the type initializes, so a malformed constant fails
        /// the first use of JobData with a TypeInitializationException.
        /// </summary>
        public static readonly Uri DefaultServiceWebsite = new Uri(JobDeliveryConstants.DEFAULT_DELIVERY_URL);
        public static readonly Uri DefaultServiceSupportWebsite = new Uri(JobDeliveryConstants.DEFAULT_DELIVERY_SUPPORT_URL);

        /// <summary>
        /// Setters are private, so only CreateJobData fills these properties and a snapshot never
        /// changes after it is built.
        /// </summary>
        public Guid JobUuid { get; private set; }
        public string ServiceType { get; private set; }
        public int PageCount { get; private set; }
        public string ContentFolder { get; private set; }
        public ContentJobState State { get; private set; }
        public string JobName { get; private set; }
        public string JobDestination { get; private set; }
        public DateTime JobCreated { get; private set; }
        public uint JobSize { get; private set; }
        public uint BytesDelivered { get; private set; }
        public double Progress { get; private set; }
        public DeliveryPausedState PausedState { get; private set; }
        public string DeliveryStatusXml { get; private set; }

        /// <summary>
        /// The job's data, or null when there is no job or no job configuration.
        /// </summary>
        public static IJobData CreateJobData(IContentJob<IEvent> job, ContentJobState state, double progress = 0)
        {
            // Both checks are needed because every configuration-based property below dereferences
            // JobConfiguration.
            if (job == null || job.JobConfiguration == null)
            {
                return null;
            }
            // The delivery may be absent; each delivery-based property then takes a neutral value:
            // null names, 0 bytes sent and NotPaused.
            var delivery = job.JobDelivery;
            return new JobData
            {
                JobUuid = job.JobConfiguration.Uuid,
                JobName = job.JobConfiguration.JobName,
                PageCount = job.JobConfiguration.PageCount,
                ContentFolder = job.JobConfiguration.ContentFolder,
                ServiceType = delivery == null ? null : delivery.ServiceType,
                JobDestination = delivery == null ? null : delivery.JobDestination,
                BytesDelivered = delivery == null ? 0 : delivery.TotalBytesSent,
                PausedState = delivery == null ? DeliveryPausedState.NotPaused : delivery.PausedState,
                JobCreated = job.Created,
                JobSize = job.Size,
                DeliveryStatusXml = job.DeliveryStatusData,
                State = state,
                Progress = progress
            };
        }
    }
}
