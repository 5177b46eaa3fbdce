/*
 * Holds one SQLite connection and a lock object for derived database managers. Derived classes
 * open the connection with OpenConnection, and CloseConnection tears it down, including from
 * Dispose. AcquireLock and ReleaseLock wrap Monitor on the shared _Lock.
 */
using System;

namespace AldeLin.Database
{
    public class TraceDBManagerBase : IDisposable, ITransactionDBManager<object>
    {
        protected object _Lock = new object();

        protected SQLite.SQLiteConnection _Connection;

        public object Transaction { get; set; }

        #region Connection Management
        protected void OpenConnection( string fileName )
        {
            // The Guid only tags this debug log line and is not stored.
            Guid aId = Guid.NewGuid();

            _Connection = new SQLite.SQLiteConnection( fileName, true );

            Utils.Trace.LogDebug( "Connection opened: " + _Connection.DatabasePath + ", id = " + aId.ToString() );
        }

        protected void CloseConnection()
        {
            if( _Connection != null )
            {
                // The path is read before Dispose so it can still be logged afterwards.
                string aDatabasePath = _Connection.DatabasePath;

                _Connection.Tracer = null;
                _Connection.Dispose();
                // Nulling the field makes a later call skip the block, so repeated Dispose calls
                // are harmless.
                _Connection = null;

                Utils.Trace.LogDebug("Connection closed: " + aDatabasePath);
            }
        }
        #endregion

        #region Transaction Shortcuts
        public void AcquireLock()
        {
            System.Threading.Monitor.Enter( _Lock );
        }

        public void ReleaseLock()
        {
            // Monitor.Exit throws if the calling thread does not hold _Lock, so each call must
            // follow an AcquireLock on the same thread.
            System.Threading.Monitor.Exit( _Lock );
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call this base method so the connection still gets closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            CloseConnection();
        }
        #endregion
    }
}
