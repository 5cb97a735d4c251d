using System;
using System.IO;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Reads a job configuration file: CustomData XML with one tag per JobConfiguration property.
    /// Relative file names are taken from the content folder, which defaults to the file's folder.
    /// </summary>
    public class CustomDataJobConfigFactory : JobConfigFactory
    {
        public override IJobConfiguration CreateJobConfig(string jobConfig)
        {
            Validator.ThrowIfNullOrEmpty(jobConfig, nameof(jobConfig));
            var xml = new CustomDataXml();
            xml.SetXmlString(File.ReadAllText(jobConfig));

            string folder = Tag(xml, "ContentFolder") ?? Path.GetDirectoryName(Path.GetFullPath(jobConfig));
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            string uuid = Tag(xml, "Uuid");
            string pageCount = Tag(xml, "PageCount");
            return new JobConfiguration
            {
                Uuid = uuid == null ? Guid.NewGuid() : new Guid(uuid),
                MimeType = Tag(xml, "MimeType"),
                JobName = Tag(xml, "JobName"),
                ContentFolder = folder,
                SourceFile = InFolder(folder, Tag(xml, "SourceFile")),
                DestFile = Tag(xml, "DestFile"),
                PageCount = pageCount == null ? 0 : int.Parse(pageCount),
                JobTicketFile = InFolder(folder, Tag(xml, "JobTicketFile")),
                JobConfigFile = Path.GetFullPath(jobConfig)
            };
        }

        /// <summary>
        /// The tag's value, or null when absent or empty.
        /// </summary>
        public static string Tag(CustomDataXml xml, string tag)
        {
            string value;
            return xml.GetTagValue(tag, out value) && !string.IsNullOrEmpty(value) ? value : null;
        }

        private static string InFolder(string folder, string file)
        {
            return file == null ? null : Path.Combine(folder, file);
        }
    }
}
