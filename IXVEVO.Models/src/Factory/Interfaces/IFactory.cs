using System;

namespace IXVEVO.Models.Factory.Interfaces
{
    /// <summary>
    /// Used to create "Factory" which return a new instance of implemented interface
    /// Eg. Given a specific interface IDataWriteStream a factory can be made to return an IXVEVO.Models.Streams.FileWriteStream object 
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// Factory.FactoryType returns the type of factory that has been implemented.
        /// A Factory implementation of Factory.FactoryType returns the class type
        /// Eg. A FileWriteStreamFactory implementation returns IXVEVO.Models.Streams.FileWriteStream
        /// </summary>
        Type FactoryType { get; }
    }
}
