using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Abstract JobConfigFactory class definition.
    /// </summary>
    public abstract class JobConfigFactory : IJobConfigFactory
    {
        /// <summary>
        /// Class accessor for the factory type property
        /// </summary>
        public System.Type FactoryType => typeof(IJobConfiguration);

        /// <summary>
        /// Abstract method to create a job configuration
        /// </summary>
        /// <param name="jobConfig">The job configuration source</param>
        /// <returns>The created job configuration</returns>
        public abstract IJobConfiguration CreateJobConfig(string jobConfig);
    }
}
