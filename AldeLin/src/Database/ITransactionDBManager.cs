/*
 * Declares a settable transaction slot typed by T, which every generic store interface here
 * inherits.
 */
using System;

namespace AldeLin.Database
{
    public interface ITransactionDBManager<T>
        : IDisposable
    {
        T Transaction { set; get; }
    }
}
