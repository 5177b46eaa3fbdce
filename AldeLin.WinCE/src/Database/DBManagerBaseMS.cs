using System;
using AldeLin.Utils;

namespace AldeLin.Database
{
    /// <summary>
    /// Base class for Database manager
    /// </summary>
    public abstract class DBManagerBaseMS : IDisposable
    {
        /// <summary>
        /// The connection used for database access
        /// </summary>
        protected ISQLConnection _Connection;

        /// <summary>
        /// The connection used for getting the next id
        /// </summary>
        protected ISQLConnection _NextIdConnection;

        /// <summary>
        /// Indicates whether the database connection is owned by this object.
        /// </summary>
        private bool _ConnectionOwned = false;

        /// <summary>
        /// The aldelin instance identifier
        /// </summary>
        protected string _AldeLinInstanceId;

        /// <summary>
        /// The db type post fix
        /// </summary>
        protected string _DbTypePostFix;

        /// <summary>
        /// The database file type
        /// </summary>
        protected DatabaseFileType _DbFileType;

        /// <summary>
        /// The database file type text value.
        /// </summary>
        protected string _DbFileTypeValue;

        /// <summary>
        /// Gets or sets the transaction.
        /// </summary>
        /// <value>
        /// The transaction.
        /// </value>
        public ISQLTransaction Transaction { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="DBManagerBaseMS"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="nextIdConnection">The next id connection.</param>
        /// <param name="connectionOwned">if set to <c>true</c> [connection owned].</param>
        /// <param name="aldeLinInstanceId">The aldelin instance id.</param>
        /// <param name="dbFileType">Type of the db file.</param>
        /// <param name="dbTypePostFix">The db type post fix.</param>
        public DBManagerBaseMS( ISQLConnection connection, ISQLConnection nextIdConnection
            , bool connectionOwned, string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
        {
            _Connection = connection;
            _NextIdConnection = nextIdConnection;
            _ConnectionOwned = connectionOwned;
            _AldeLinInstanceId = aldeLinInstanceId;
           _DbFileType = dbFileType;
            // The enum's text is computed once here, so every table name built later uses the same
            // file type text.
            _DbFileTypeValue = dbFileType.ToString();
            _DbTypePostFix = dbTypePostFix;
        }

        protected ISQLCommand GetCommand(string sql)
        {
            // Commands join the current transaction when one is set; with no transaction they run
            // on the connection alone.
            if (Transaction == null)
            {
                return _Connection.CreateCommand(sql);
            }
            return _Connection.CreateCommand(sql, Transaction);
        }

        /// <summary>
        /// Builds the name of the table.
        /// </summary>
        /// <param name="pureTableName">Name of the table.</param>
        /// <returns></returns>
        protected string BuildTableName(string pureTableName)
        {
            // Default form: this manager's own postfix and bracket notation.
            return DatabaseHelperMS.BuildTableName(pureTableName,_AldeLinInstanceId, _DbFileTypeValue, _DbTypePostFix, true);
        }

        /// <summary>
        /// Builds the name of the table.
        /// </summary>
        /// <param name="pureTableName">Name of the table.</param>
        /// <returns></returns>
        protected string BuildTableName(string pureTableName, string dbTypePostFix, bool addBracketNotation)
        {
            // Keeps this instance id and file type but takes another postfix, so a manager can
            // address a table of a different database type, with or without brackets.
            return DatabaseHelperMS.BuildTableName(pureTableName, _AldeLinInstanceId, _DbFileTypeValue, dbTypePostFix, addBracketNotation);
        }

        /// <summary>
        /// Builds the name of the table.
        /// </summary>
        /// <param name="pureTableName">Name of the table.</param>
        /// <returns></returns>
        protected string BuildTableName(string pureTableName, string dbTypePostFix)
        {
            return DatabaseHelperMS.BuildTableName(pureTableName, _AldeLinInstanceId, _DbFileTypeValue, dbTypePostFix, true);
        }

        /// <summary>
        /// Creates the database helper.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="useTransaction">if set to <c>true</c> [use transaction].</param>
        /// <returns>The created database helper</returns>
        protected virtual DatabaseHelperMS CreateDatabaseHelper(ISQLConnection connection, bool useTransaction)
        {
            return CreateDatabaseHelper(connection, useTransaction, _AldeLinInstanceId, _DbFileType, _DbTypePostFix);
        }

        /// <summary>
        /// Creates the database helper.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        protected virtual DatabaseHelperMS CreateDatabaseHelper(ISQLConnection connection)
        {
            // Defaults to sharing the current transaction.
            return CreateDatabaseHelper(connection, true, _AldeLinInstanceId, _DbFileType, _DbTypePostFix);
        }

        /// <summary>
        /// Creates the database helper.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="aldeLinInstanceId">The aldelin instance id.</param>
        /// <param name="dbFileType">Type of the database file.</param>
        /// <param name="dbTypePostFix">The database type post fix.</param>
        /// <returns></returns>
        protected virtual DatabaseHelperMS CreateDatabaseHelper(ISQLConnection connection, string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
        {
            // Shares the current transaction, but builds table names for the given instance, file
            // type and postfix instead of this manager's.
            return CreateDatabaseHelper(connection, true, aldeLinInstanceId, dbFileType, dbTypePostFix);
        }

        /// <summary>
        /// Creates the database helper.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="useTransaction">if set to <c>true</c> [use transaction].</param>
        /// <param name="aldeLinInstanceId">The aldelin instance id.</param>
        /// <param name="dbFileType">Type of the database file.</param>
        /// <param name="dbTypePostFix">The database type post fix.</param>
        /// <returns>The created database helper</returns>
        protected virtual DatabaseHelperMS CreateDatabaseHelper(ISQLConnection connection, bool useTransaction, string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
        {
            DatabaseHelperMS dbHelper = new DatabaseHelperMS(connection, aldeLinInstanceId, dbFileType, dbTypePostFix);
            // The helper receives whatever Transaction holds at this moment, null included. A
            // later change to this manager's Transaction is not passed on to an already created
            // helper.
            if (useTransaction)
                dbHelper.Transaction = Transaction;
            return dbHelper;
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the connections, so a finalizer pass would have
            // nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// 	<c>true</c> to release both managed and unmanaged
        /// resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored; owned connections are closed and disposed on either
            // path.
            CloseConnection();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        protected void CloseConnection()
        {
            // False means owned connections are disposed and both references are cleared, so this
            // manager cannot create commands afterwards.
            CloseConnection(false);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        protected void CloseConnection(bool keepConnection)
        {
            //close and delete connection
            if (_ConnectionOwned && _NextIdConnection != null)
            {
                // With keepConnection true, an owned connection is only closed, not disposed, and
                // the reference stays set.
                _NextIdConnection.Close();
                if (!keepConnection)
                {
                    _NextIdConnection.Dispose();
                }
            }
            // References are dropped even when the connection is not owned: a borrowed connection
            // is never closed or disposed here, and the caller keeps control of it.
            if (!keepConnection)
            {
                _NextIdConnection = null;
            }

            if (_ConnectionOwned && _Connection != null)
            {
                _Connection.Close();
                if (!keepConnection)
                {
                    _Connection.Dispose();
                }
                // Logs only when an owned connection was actually closed, so borrowed connections
                // leave no trace entry.
                Trace.LogInfo(this.GetType().FullName);
            }
            if (!keepConnection)
            {
                _Connection = null;
            }
        }
    }
}
