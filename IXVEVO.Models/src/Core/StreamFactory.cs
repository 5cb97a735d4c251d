using System;
using System.IO;

using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Abstract class provides some default methods
    /// </summary>
    public abstract class StreamFactory : IStreamFactory
    {
        /// <summary>
        /// Returns Type for collection
        /// </summary>
        public Type FactoryType
        {
            // Always Stream for every derived factory, whatever concrete stream it returns.
            get { return typeof(Stream); }
        }

        /// <summary>
        /// Creates an input stream
        /// </summary>
        /// <param name="source">File to used for stream</param>
        /// <returns>FileStream</returns>
        public abstract Stream CreateInputStream(string source);

        /// <summary>
        /// Creates an output stream
        /// </summary>
        /// <param name="source">File to used for stream</param>
        /// <param name="writeOnly">Write Only, no read</param>
        /// <returns>FileStream</returns>
        public abstract Stream CreateOutputStream(string source, bool writeOnly);
    }

}
