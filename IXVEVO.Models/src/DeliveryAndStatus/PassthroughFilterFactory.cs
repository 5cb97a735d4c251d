/*
 * Gives each job a single passthrough filter. The filter's print ticket mime type is the first
 * entry in the list whose document mime type equals the job's mime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core.Vocabulary;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Gives each job one passthrough filter, typed with the print ticket mime type of the job's
    /// document mime type.
    /// </summary>
    public class PassthroughFilterFactory : ContentJobFilterFactory
    {
        /// <summary>
        /// Order matters: FirstOrDefault takes the first entry whose document mime type matches.
        /// </summary>
        private static readonly string[] PrintTicketMimeTypeList =
        {
            PrintTicketMimeTypes.HP_PRINT_TICKET_XPS, PrintTicketMimeTypes.HP_PRINT_TICKET_POST_SCRIPT,
            PrintTicketMimeTypes.HP_PRINT_TICKET_PCLM, PrintTicketMimeTypes.HP_PRINT_TICKET_PDF,
            PrintTicketMimeTypes.HP_PRINT_TICKET_PCL5C, PrintTicketMimeTypes.HP_PRINT_TICKET_PCL5E,
            PrintTicketMimeTypes.HP_PRINT_TICKET_PCLXL, PrintTicketMimeTypes.HP_PRINT_TICKET_PCL
        };

        protected override Boolean PopulateFilterList(List<IContentJobFilter<IEvent>> filters, IJobConfiguration jobConfig, ICancelToken cancelToken)
        {
            // A mime type matching no entry gives null, and the filter is still created with that
            // null.
            string ptMimeType = PrintTicketMimeTypeList.FirstOrDefault(pt => PrintTicketMimeTypes.ToDocMimeType(pt) == jobConfig.MimeType);
            filters.Add(new PassthroughContentJobFilter(jobConfig, ptMimeType));
            // Always reports success, since adding the one filter cannot fail here.
            return true;
        }
    }
}
