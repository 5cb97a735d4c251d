namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    using System;
    using Interfaces;
    using IXVEVO.Models.Core;

    /// <summary>Class defining the event arguments used by the DeliveryQueueViewModel.</summary>
    public class DeliveryEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="DeliveryEventArgs"/> class.</summary>
        /// <param name="statusData">The object's view model.</param>
        /// <param name="kind">The kind.</param>
        public DeliveryEventArgs(IJobData statusData, DeliveryEventKind kind)
        {
            // Each constructor sets exactly one of JobStatusContext and DeliveryContext, leaving
            // the other null.
            Validator.ThrowIfNull(statusData, "jobViewModel");
            Kind = kind;
            JobStatusContext = statusData;
            DeliveryContext = null;
        }

        /// <summary>Initializes a new instance of the <see cref="DeliveryEventArgs"/> class.</summary>
        /// <param name="queueViewModel">The queue view model.</param>
        /// <param name="kind">The kind.</param>
        public DeliveryEventArgs(DeliveryQueueViewModel queueViewModel, DeliveryEventKind kind)
        {
            Validator.ThrowIfNull(queueViewModel, "queueViewModel");
            Kind = kind;
            JobStatusContext = null;
            DeliveryContext = queueViewModel;
        }

        /// <summary>Gets the kind.</summary>
        public DeliveryEventKind Kind { get; private set; }

        /// <summary>The Delivery Queue view model</summary>
        public DeliveryQueueViewModel DeliveryContext { get; private set; }

        /// <summary>Gets the job status context.</summary>
        public IJobData JobStatusContext { get; private set; }
    }
}
