/*
 * Gives subclasses a shared entry point for building a job's filter list. It checks the arguments,
 * creates an empty list and lets the subclass fill it through PopulateFilterList. The list comes
 * back only if the subclass reports success.
 */
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using System;
using System.Collections.Generic;

namespace IXVEVO.Models.DeliveryAndStatus
{
    public abstract class ContentJobFilterFactory : IContentJobFilterFactory
    {
        public List<IContentJobFilter<IEvent>> CreateFiltersList(IJobConfiguration jobConfig,
                                                                 ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(jobConfig, "jobConfig");
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            List<IContentJobFilter<IEvent>> filters = new List<IContentJobFilter<IEvent>>();

            Validator.ThrowIfNull(filters, "filters");

            // A false result gives null, which ContentJobFactory treats as no job.
            return (PopulateFilterList(filters, jobConfig, cancelToken)) ? filters : null;
        }

        public Type FactoryType
        {
            get { return typeof(IContentJobFilter<IEvent>); }
        }

        /// <summary>
        /// Returning true without adding filters still yields an empty list, and ContentJobFactory
        /// rejects that too.
        /// </summary>
        protected abstract Boolean PopulateFilterList(List<IContentJobFilter<IEvent>> filters,
                                                      IJobConfiguration jobConfig,
                                                      ICancelToken cancelToken);
    }
}
