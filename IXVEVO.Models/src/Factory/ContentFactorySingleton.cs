/*
 * Creating an instance makes it the served instance and registers the engine's eight factories,
 * keyed by each factory's own FactoryType.
 */
namespace IXVEVO.Models.Factory
{
    using Core;
    using DeliveryAndStatus;
    using DeliveryAndStatus.Delivery;
    using Interfaces;
    using Streams;

    /// <summary>
    /// The engine's factories: creating it registers them and makes it the instance that
    /// FactorySingleton.GetFactory serves.
    /// </summary>
    public class ContentFactorySingleton : FactorySingleton
    {
        public ContentFactorySingleton()
        {
            _instance = this;
            foreach (IFactory factory in new IFactory[]
            {
                new CustomDataJobConfigFactory(), new PassthroughFilterFactory(), new CustomDataJobDeliveryFactory(),
                new ContentJobFactory(), new ContentSourceFactory(), new FileStreamFactory(),
                new SynchronizedDataStreamFactory(), new DeliveryServiceFactory()
            })
            {
                // Each factory is filed under the type it reports, so lookups go by that type and
                // not by the factory's class.
                RegisterFactory(factory.FactoryType, factory);
            }
        }
    }
}
