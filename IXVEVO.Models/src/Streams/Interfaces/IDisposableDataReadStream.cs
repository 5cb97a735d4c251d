/*
 * A read stream that can also be disposed, closing its data.
 */
using System;

namespace IXVEVO.Models.Streams.Interfaces
{
    public interface IDisposableDataReadStream : IDataReadStream, IDisposable
    {
    }
}
