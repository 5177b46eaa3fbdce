/*
 * Wraps a provider connection so callers can work through the ISQL interfaces. The generic base
 * opens, closes and disposes the wrapped connection and logs each open and close with an id and a
 * running count. The SQL Server CE subclass builds commands, transactions and data adapters by
 * unwrapping the ISQL objects it receives back to their SqlCe instances. Pair each Open with one
 * Close, since both adjust the same shared count.
 */
using System;
using log4net;

namespace AldeLin.Database
{
    public abstract class SQLConnectionBase<T> : ISQLConnectionIns<T> 
        where T : System.Data.IDbConnection
    {
        private T _RealInstance; 

        public T RealInstance
        {
            get
            {
                return _RealInstance;
            }
        }

        public SQLConnectionBase(T connection)
        {
            _RealInstance = connection;
        }

        public void Open()
        {
            _RealInstance.Open();
            IsOpen = true; 
            // Each Open, including a reopen of the same object, takes the next id from the shared
            // counter. For example, the first open gets 1 and the next gets 2, and Close logs
            // whichever id the latest Open assigned.
            _Id = ++__LastId;
            __Count++;
            AldeLin.Utils.Trace.LogInfo(string.Format("Connection open id {0}, count {1}", _Id, __Count));
        }

        public void Close()
        {
            _RealInstance.Close();
            IsOpen = false;
            GC.Collect(); 
            __Count--;
            AldeLin.Utils.Trace.LogInfo(string.Format("Connection close id {0}, count {1}", _Id, __Count));
        }

        public bool IsOpen { get; private set; }

        public void Dispose()
        {
            // Dispose only disposes the wrapped connection and leaves IsOpen and the open count
            // unchanged, so only Close keeps the count in step.
            _RealInstance.Dispose();
        }

        public abstract ISQLDataAdapter CreateDataAdapter(ISQLCommand cmd);

        public abstract ISQLTransaction BeginTransaction();

        public abstract ISQLCommand CreateCommand(string sql);

        public abstract ISQLCommand CreateCommand(string sql, ISQLTransaction transaction);

        /// <summary>
        /// Statics in a generic class are separate for each T, so ids and counts are tracked per
        /// connection type rather than across all of them.
        /// </summary>
        private static int __Count = 0;
        private static int __LastId = 0;
        private int _Id = 0;

    }

    class SQLConnection : SQLConnectionBase<System.Data.SqlServerCe.SqlCeConnection>
    {
        public SQLConnection(System.Data.SqlServerCe.SqlCeConnection connection)
            : base(connection)
        {
        }

        public override ISQLDataAdapter CreateDataAdapter(ISQLCommand cmd)
        {
            // The cast requires a command created by this provider's wrapper; any other
            // ISQLCommand implementation throws InvalidCastException here.
            System.Data.SqlServerCe.SqlCeDataAdapter da = new System.Data.SqlServerCe.SqlCeDataAdapter(((ISQLCommandIns<System.Data.SqlServerCe.SqlCeCommand>)cmd).RealInstance);
            return new AldeLin.Database.SQLDataAdapter(da);
        }

        public override ISQLTransaction BeginTransaction()
        {
            return new AldeLin.Database.SQLTransaction(RealInstance.BeginTransaction());
        }

        public override ISQLCommand CreateCommand(string sql)
        {
            return new AldeLin.Database.SQLCommand(new System.Data.SqlServerCe.SqlCeCommand(sql, RealInstance));
        }

        public override ISQLCommand CreateCommand(string sql, ISQLTransaction transaction)
        {
            // The transaction must likewise wrap a SqlCeTransaction, such as one returned by
            // BeginTransaction on this class.
            return new AldeLin.Database.SQLCommand(new System.Data.SqlServerCe.SqlCeCommand(sql, RealInstance, ((ISQLTransactionIns<System.Data.SqlServerCe.SqlCeTransaction>)transaction).RealInstance));
        }
    }
}
