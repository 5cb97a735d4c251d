/*
 * Builds a content job delivery for a job configuration in three stages. A subclass first turns
 * the configuration into delivery attributes. A delivery service is then obtained from the factory
 * registered for IContentDeliveryService. Finally the attributes and service are paired into a
 * ContentJobDelivery, a stage subclasses may override. The cancel token is checked between stages
 * and again at the end, so a cancellation at any point yields null rather than a partly built
 * delivery.
 */
using System;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    public abstract class ContentJobDeliveryFactory : IContentJobDeliveryFactory
    {
        /// <summary>
        /// Type of IFactory this factory creates.
        /// </summary>
        public Type FactoryType
        {
            get { return typeof (IContentJobDelivery<IEvent>); }
        }

        /// <summary>
        /// Returning null makes CreateJobDelivery return null without looking up a delivery
        /// service.
        /// </summary>
        public abstract IDeliveryAttributes CreateDeliveryAttributes(IJobConfiguration jobConfig);

        protected virtual IContentJobDelivery<IEvent> CreateJobDeliveryWithService(IJobConfiguration jobConfig,
            IDeliveryAttributes attributes, IContentDeliveryService service, ICancelToken cancelToken,
            DeliveryPausedState deliveryPausedState)
        {
            IContentJobDelivery<IEvent> returnValue = null;

            // A cancellation between service creation and this call yields null here rather than a
            // delivery.
            if (!cancelToken.IsCancellationRequested)
            {
                returnValue = new ContentJobDelivery(service, attributes, deliveryPausedState);
            }

            return returnValue;
        }

        public virtual IContentJobDelivery<IEvent> CreateJobDelivery(IJobConfiguration jobConfig,
            ICancelToken cancelToken, DeliveryPausedState deliveryPausedState)
        {
            Validator.ThrowIfNull(jobConfig, "jobConfig");
            // A configuration without a destination file is rejected before any attributes or
            // service are created.
            Validator.ThrowIfNullOrEmpty(jobConfig.DestFile, "jobConfig.DestFile");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            IContentJobDelivery<IEvent> returnValue = null;

            IDeliveryAttributes attributes = CreateDeliveryAttributes(jobConfig);

            if (attributes != null && !cancelToken.IsCancellationRequested)
            {
                // The as-cast gives null if the registered factory is not an
                // IContentDeliveryServiceFactory; no service is created then, and the result is
                // null.
                IContentDeliveryServiceFactory factory =
                    FactorySingleton.GetFactory(typeof (IContentDeliveryService)) as IContentDeliveryServiceFactory;

                IContentDeliveryService service = factory != null
                    ? factory.CreateDeliveryService(attributes, cancelToken)
                    : null;

                if (service != null && !cancelToken.IsCancellationRequested)
                {
                    returnValue = CreateJobDeliveryWithService(jobConfig, attributes, service, cancelToken,
                        deliveryPausedState);
                }
            }

            // Cancellation is checked once more, so a delivery created just before a cancel is
            // still discarded.
            return (cancelToken.IsCancellationRequested) ? null : returnValue;
        }
    }
}
