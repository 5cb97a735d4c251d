/*
 * Small contracts shared by the engine: filters that test objects against criteria, composite
 * filters that collect them, key/value readers, reference-counted keep-alive objects and a factory
 * that opens input and output streams by name.
 */
using System;
using System.IO;
using IXVEVO.Models.Factory.Interfaces;

namespace IXVEVO.Models.Core.Interfaces
{
    public interface IQueryFilter<in T>
    {
        bool MeetsCriteria(T queryObject);
    }

    public interface ICompositeQueryFilter<T> : IQueryFilter<T>
    {
        void Add(IQueryFilter<T> queryFilter);
    }

    /// <summary>
    /// Key/value access to data, such as a registry key and its values.
    /// </summary>
    public interface IValue
    {
        /// <summary>
        /// Returns whether the value was found; the out parameter carries it.
        /// </summary>
        bool GetValue(string valueName, out string value);

        bool GetValue(string valueName, out uint value);

        /// <summary>
        /// The two-name overloads look the value up under a named key rather than the current one.
        /// </summary>
        bool GetValue(string keyName, string valueName, out string value);

        bool GetValue(string keyName, string valueName, out uint value);
    }

    public interface IDisposableValue : IValue, IDisposable
    {
    }

    public interface IDataStore<T> : IValue
    {
    }

    public interface IDisposableDataStore<T> : IDisposableValue
    {
    }

    public interface IKeepAlive
    {
        long ReferenceCount { get; }

        bool KeepObjectAlive { get; }

        long IncrementKeepAlive();

        long DecrementKeepAlive();
    }

    public interface IStreamFactory : IFactory
    {
        Stream CreateInputStream(string source);

        Stream CreateOutputStream(string source, bool writeOnly);
    }
}
