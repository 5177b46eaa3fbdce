/*
 * A disposable transaction that ends either in Commit or in Rollback.
 */
using System;

namespace AldeLin.Database
{
    public interface ISQLTransaction : IDisposable
    {
        void Commit();
        void Rollback();
    }
}
