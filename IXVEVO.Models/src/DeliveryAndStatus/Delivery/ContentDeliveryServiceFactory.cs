namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    using System;
    using IXVEVO.Models.Cancellation.Interfaces;
    using IXVEVO.Models.Core;
    using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
    using IXVEVO.Models.Factory.Interfaces;


    /// <summary>
    /// Creates content delivery services.
    /// </summary>
    public abstract class ContentDeliveryServiceFactory : DisposableBase, IContentDeliveryServiceFactory, IFactory
    {
        /// <summary>
        /// Creates a content delivery service.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>A content delivery service.</returns>
        public abstract IContentDeliveryService CreateDeliveryService(IDeliveryAttributes attributes, ICancelToken cancelToken);

        /// <summary>
        /// Gets the type of factory.
        /// </summary>
        /// <value>The type of factory.</value>
        public Type FactoryType
        {
            get
            {
                // Reports the interface type this factory produces, not the concrete factory type.
                return typeof(IContentDeliveryService);
            }
        }

        #region Protected Methods

        /// <summary>
        /// Creates an instance of a content delivery service based on the passed in serviceType.
        /// </summary>
        /// <param name="serviceType">Type of content service.</param>
        /// <param name="cancelToken">the cancel token.</param>
        /// <returns>
        /// An instance of IContentDeliveryService if successfully created, null otherwise.
        /// </returns>
        protected virtual IContentDeliveryService CreateDeliveryService(string serviceType, ICancelToken cancelToken)
        {
            // Both arguments are checked even though this base version never creates a service.
            Validator.ThrowIfNull(serviceType, "serviceType");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            // The base version always returns null. Subclasses override it to build the service
            // named by serviceType.
            IContentDeliveryService deliveryService = null;

            // Even when a subclass fills in a service, cancellation makes this return null
            // instead.
            return !cancelToken.IsCancellationRequested ? deliveryService : null;
        }
        #endregion
    }
}
