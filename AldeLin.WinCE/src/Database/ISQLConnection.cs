/*
 * A disposable database connection that opens, closes and reports its state. It begins
 * transactions and creates data adapters and commands, and a command can be bound to a
 * transaction.
 */
using System;

namespace AldeLin.Database
{
    public interface ISQLConnection : IDisposable
    {
        void Open();

        void Close();

        bool IsOpen { get; }

        ISQLDataAdapter CreateDataAdapter(ISQLCommand cmd);
        ISQLTransaction BeginTransaction();

        ISQLCommand CreateCommand(string sql);
		ISQLCommand CreateCommand(string sql, ISQLTransaction transaction);
    }
}
