/*
 * Declares a read-only view of one content job, with getters only, covering its identity, service
 * type, state, size, delivery progress, pause state and status XML.
 */
using System;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    public interface IJobData
    {
        Guid JobUuid { get; }
        string ServiceType { get; }
        int PageCount { get; }
        string ContentFolder { get; }
        ContentJobState State { get; }
        string JobName { get; }
        string JobDestination { get; }
        DateTime JobCreated { get; }
        /// <summary>
        /// JobSize and BytesDelivered are unsigned 32-bit values, so neither can be negative.
        /// </summary>
        uint JobSize { get; }
        uint BytesDelivered { get; }
        double Progress { get; }
        DeliveryPausedState PausedState { get; }
        string DeliveryStatusXml { get; }
    }
}
