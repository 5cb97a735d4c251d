/*
 * A named, MIME-typed, disposable stream that hands out a read side and a write side.
 */
using System;

namespace IXVEVO.Models.Streams.Interfaces
{
    public interface ISynchronizedDataStream : IDisposable
    {
        // Eg. Application/Pdf
        string MimeType { get; }

        string Name { get; }

        IDataReadStream GetReadStream();

        IDataWriteStream GetWriteStream();
    }
}
