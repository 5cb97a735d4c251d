/*
 * A print queue with a settable IsCurrent, a read-only IsStatic, its driver and a disposable data
 * store.
 */
using System;
using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Print.Interfaces
{
    public interface IPrintQueue : IPrintObject
    {
        Boolean IsCurrent { get; set; }

        Boolean IsStatic { get; }

        IPrintObject PrinterDriver { get; }

        IDisposableDataStore<IDisposableValue> GetDataStore();
    }
}
