// Stand-in for System.Data.SqlServerCe.SqlCeConnection, SqlCeTransaction and SqlCeEngine (SQL Server Compact):
// the database is an SQLite file, opened through Mono.Data.Sqlite. The SQL CE connection string's
// "data source" names the file.
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class ConnectionStrings
    {
        /// <summary>The file that an SQL CE connection string names.</summary>
        public static string DataSource(string connectionString)
        {
            DbConnectionStringBuilder b = new DbConnectionStringBuilder();
            b.ConnectionString = connectionString ?? string.Empty;
            object source;
            if (b.TryGetValue("data source", out source) || b.TryGetValue("datasource", out source))
                return Convert.ToString(source);
            return null;
        }

        public static string ToSqlite(string connectionString)
        {
            SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder();
            // Only the data source is carried over to SQLite, so other SQL CE keywords such as
            // Password have no effect here, while SQL CE applies them when it opens the file.
            b.DataSource = DataSource(connectionString);
            b.Version = 3;
            return b.ConnectionString;
        }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection()
            : this(string.Empty)
        {
        }

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection();
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                Inner.ConnectionString = string.IsNullOrEmpty(value) ? string.Empty : ConnectionStrings.ToSqlite(value);
            }
        }

        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return ConnectionStrings.DataSource(_connectionString); } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            string file = DataSource;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + file + " ]");
            SqlCeDialect.Init();
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction());
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level is ignored in this stub, so every transaction runs at SQLite's
            // default level, while SQL CE starts the transaction at the level it is asked for.
            return new SqlCeTransaction(this, Inner.BeginTransaction());
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Creates the database file.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        /// <summary>Creates an empty database; fails when the file exists already.</summary>
        public void CreateDatabase()
        {
            string file = ConnectionStrings.DataSource(LocalConnectionString);
            if (File.Exists(file))
                throw new SqlCeException("File already exists. Try using a different database name. [ File name = " + file + " ]");
            SqliteConnection.CreateFile(file);
        }

        public void Dispose()
        {
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }

        public SqlCeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
