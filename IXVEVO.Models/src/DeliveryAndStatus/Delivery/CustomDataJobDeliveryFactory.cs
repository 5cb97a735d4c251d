/*
 * Builds a job's delivery attributes by reading its configuration file again and copying the
 * delivery tags it finds into the attribute properties.
 */
using System.IO;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    /// <summary>
    /// Takes a job's delivery attributes from the delivery tags of its job configuration file.
    /// </summary>
    public class CustomDataJobDeliveryFactory : ContentJobDeliveryFactory
    {
        /// <summary>
        /// Only these tags are copied; other tags in the file do not reach the delivery attributes.
        /// </summary>
        private static readonly string[] DeliveryTags =
        {
            JobDeliveryConstants.DELIVERY_TYPE, JobDeliveryConstants.ADDRESS, JobDeliveryConstants.DISPLAY_ADDRESS,
            JobDeliveryConstants.DELIVERY_MODULE, ContentDeliveryServiceConstants.SDK_DESTINATION_NAME
        };

        public override IDeliveryAttributes CreateDeliveryAttributes(IJobConfiguration jobConfig)
        {
            var xml = new CustomDataXml();
            // JobConfigFile must name a readable file; CustomDataJobConfigFactory sets it to the
            // full path of the file it read.
            xml.SetXmlString(File.ReadAllText(jobConfig.JobConfigFile));
            var attributes = new DeliveryAttributes(jobConfig);
            foreach (string tag in DeliveryTags)
            {
                // Tag gives null for an absent or empty tag, so such tags leave no property at
                // all.
                string value = CustomDataJobConfigFactory.Tag(xml, tag);
                if (value != null)
                {
                    attributes.Properties.Add(tag, value);
                }
            }
            return attributes;
        }
    }
}
