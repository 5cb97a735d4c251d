using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Settings data structure.
    /// </summary>
    public class Settings : ISettings
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source">Path/file of the settings source</param>
        public Settings(string source)
        {
            // An empty source path is rejected as well as null.
            Validator.ThrowIfNullOrEmpty(source, "source");
            Source = source;
        }

        /// <summary>
        /// Accessor for the source path/file
        /// </summary>
        public string Source { get; protected set; }
    }
}
