/*
 * A disposable builder that supplies the update and insert commands for a data adapter.
 */
using System;

namespace AldeLin.Database
{
    public interface ISQLCommandBuilder : IDisposable
    {
        ISQLCommand GetUpdateCommand();
        ISQLCommand GetInsertCommand();
    }
}
