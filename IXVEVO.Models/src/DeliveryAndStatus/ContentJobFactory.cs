/*
 * Builds a content job on a thread-pool task by resolving three factories from FactorySingleton in
 * a fixed order: job configuration, then the filter list, then delivery. Each stage runs only if
 * the previous one produced a result and cancellation has not been requested. Otherwise the task
 * returns null instead of throwing. The same DeliveryPausedState goes to both the delivery and the
 * finished ContentJob.
 */
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;
using System;
using System.Threading.Tasks;

namespace IXVEVO.Models.DeliveryAndStatus
{
    public class ContentJobFactory : IContentJobFactory
    {
        public async Task<IContentJob<IEvent>> CreateContentJobAsync(string jobConfigFile,
                                                                     ICancelToken cancelToken,
                                                                     DeliveryPausedState deliveryPausedState)
        {
            // Null or empty arguments throw before any work is queued on the thread pool.
            Validator.ThrowIfNullOrEmpty(jobConfigFile, nameof(jobConfigFile));
            Validator.ThrowIfNull(cancelToken, nameof(cancelToken));

            IContentJob<IEvent> response = await Task.Run(() =>
            {
                IContentJob<IEvent> result = null;

                try
                {
                    // If the registered factory is not an IJobConfigFactory, the cast gives null,
                    // and the whole job resolves to null.
                    IJobConfigFactory jobConfigFactory = FactorySingleton.GetFactory(typeof(IJobConfiguration)) as IJobConfigFactory;
                    IJobConfiguration jobConfig = (jobConfigFactory != null) ? jobConfigFactory.CreateJobConfig(jobConfigFile) : null;

                    if (jobConfig != null &&
                        !cancelToken.IsCancellationRequested)
                    {
                        IContentJobFilterFactory filterFactory = FactorySingleton.GetFactory(typeof(IContentJobFilter<IEvent>)) as IContentJobFilterFactory;
                        var contentJobFilters = (filterFactory != null) ? filterFactory.CreateFiltersList(jobConfig, cancelToken) : null;

                        // An empty filter list counts as failure, the same as null, so no job is
                        // built.
                        if (contentJobFilters != null &&
                            contentJobFilters.Count > 0 &&
                            !cancelToken.IsCancellationRequested)
                        {
                            IContentJobDeliveryFactory jobDeliveryFactory = FactorySingleton.GetFactory(typeof(IContentJobDelivery<IEvent>)) as IContentJobDeliveryFactory;
                            var jobDelivery = (jobDeliveryFactory != null) ? jobDeliveryFactory.CreateJobDelivery(jobConfig, cancelToken, deliveryPausedState) : null;

                            if (jobDelivery != null &&
                                !cancelToken.IsCancellationRequested)
                            {
                                // Reached only when a configuration, at least one filter and a
                                // delivery all exist, and cancellation was checked after each
                                // stage.
                                result = new ContentJob(jobDelivery, contentJobFilters, jobConfig, deliveryPausedState);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrows with the original stack trace, so a factory error reaches the
                    // caller when it awaits the returned task.
                    throw;
                }

                return result;
            });

            return response;
        }

        /// <summary>
        /// Reports the product type, the same kind of type key this class passes to
        /// FactorySingleton.GetFactory.
        /// </summary>
        public Type FactoryType
        {
            get { return typeof(IContentJob<IEvent>); }
        }
    }
}
