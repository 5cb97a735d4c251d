using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;


namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Concrete Document class
    /// </summary>
    public class Document : IDocument
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name of the document</param>
        /// <param name="source">path and name of source file for document</param>
        public Document(string name, string source)
        {
            // Both name and source must be non-empty; a Document can never carry a blank path.
            Validator.ThrowIfNullOrEmpty(name, "name");
            Validator.ThrowIfNullOrEmpty(source, "source");

            Name = name;
            Source = source;
        }

        /// <summary>
        /// Name of the document
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Source of the document
        /// </summary>
        public string Source { get; protected set; }
    }
}
