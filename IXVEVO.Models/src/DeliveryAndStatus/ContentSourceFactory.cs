using System.Threading.Tasks;

using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.Core.Interfaces;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Factory.Interfaces;
using IXVEVO.Models.Streams;
using IXVEVO.Models.Streams.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Microsoft/System.IO.Stream factory for content sources
    /// </summary>
    public class ContentSourceFactory : IContentSourceFactory
    {
        /// <summary>
        /// Accessor for our factory type
        /// </summary>
        public System.Type FactoryType => typeof(IContentSource);

        /// <summary>
        /// Creates a ContentSource based on the supplied package configuration and settings
        /// </summary>
        /// <param name="pkgConfig">Package configuration holding the source files</param>
        /// <param name="settings">Settings for the content source</param>
        /// <returns>A Task containing the created content source</returns>
        public async Task<IContentSource> CreateContentSourceAsync(IJobPackageConfiguration pkgConfig, ISettings settings)
        {
            // The package must list at least one source file, so the content source built here is
            // never empty.
            Validator.ThrowIfNull(pkgConfig, "pkgConfig");
            Validator.ThrowIfNullOrEmptyList(pkgConfig.SourceFiles, "pkgConfig.SourceFiles");
            Validator.ThrowIfNull(settings, "settings");

            IContentSource contentSource = await Task.Run(() =>
            {
                IContentSource retVal = new ContentSource(settings);

                // Each source file becomes a Document named after the package, so every document
                // shares pkgConfig.Name and differs only by Source.
                foreach (string file in pkgConfig.SourceFiles)
                {
                    // Duplicates are dropped by AddDocument, so repeated paths do not add extra
                    // documents.
                    retVal.AddDocument(new Document(pkgConfig.Name, file));
                }

                return retVal;
            });
            return contentSource;
        }
    }
}
