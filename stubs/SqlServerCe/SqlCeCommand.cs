// Stand-in for System.Data.SqlServerCe.SqlCeCommand, SqlCeParameter and SqlCeParameterCollection (SQL Server
// Compact): each execution runs an SQLite command (Mono.Data.Sqlite) with the same parameters and the text
// rewritten from SQL CE's dialect to SQLite's (SqlCeDialect). A
// TableDirect command names a table: it reads the whole table, and its updatable result set inserts rows.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();
        private CommandType _commandType = CommandType.Text;

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        public new SqlCeConnection Connection { get; set; }
        public new SqlCeTransaction Transaction { get; set; }

        public new SqlCeParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        /// <summary>The SQL that SQLite runs: for TableDirect, all rows of the named table.</summary>
        internal string SqlText
        {
            get { return _commandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText + "]" : SqlCeDialect.ToSqlite(CommandText); }
        }

        internal SqliteCommand CreateInner(string sql)
        {
            if (Connection == null)
                throw new InvalidOperationException("The connection property has not been initialized.");
            SqliteCommand inner = Connection.Inner.CreateCommand();
            inner.CommandText = sql;
            if (Transaction != null)
                inner.Transaction = Transaction.Inner;
            foreach (SqlCeParameter p in _parameters)
            {
                SqliteParameter sp = inner.CreateParameter();
                sp.ParameterName = p.ParameterName;
                if (p.HasDbType)
                    sp.DbType = p.DbType;
                sp.Value = p.Value ?? DBNull.Value;
                inner.Parameters.Add(sp);
            }
            return inner;
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand inner = CreateInner(SqlText))
                return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand inner = CreateInner(SqlText))
            using (SqliteDataReader reader = inner.ExecuteReader())
                return reader.Read() ? SqlCeDataReader.ToSqlCe(reader.GetValue(0), reader.GetDataTypeName(0)) : null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            SqliteCommand inner = CreateInner(SqlText);
            return new SqlCeDataReader(inner, inner.ExecuteReader(behavior));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        /// <summary>A reader over the command's rows; an updatable one on a TableDirect command also inserts rows into the table.</summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            // Only the Updatable flag has an effect in this stub: the rows always come from a
            // forward-only SQLite reader, whatever Scrollable or Sensitive ask for, while SQL CE
            // opens a scrollable cursor for Scrollable and one that sees later changes for
            // Sensitive.
            SqliteCommand inner = CreateInner(SqlText);
            return new SqlCeResultSet(this, inner, inner.ExecuteReader(), options);
        }

        public new SqlCeParameter CreateParameter()
        {
            return new SqlCeParameter();
        }

        protected override DbParameter CreateDbParameter()
        {
            return CreateParameter();
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        private SqlDbType _sqlDbType = SqlDbType.NVarChar;
        private DbType _dbType = DbType.String;

        public SqlCeParameter()
        {
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
        }

        public SqlCeParameter(string parameterName, object value)
            : this()
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType)
            : this()
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        /// <summary>The type given to the parameter; without one, SQLite binds the value by its own type.</summary>
        public override DbType DbType
        {
            get { return _dbType; }
            set { _dbType = value; HasDbType = true; }
        }

        internal bool HasDbType { get; private set; }

        /// <summary>The SQL CE type; it sets the matching DbType (a timestamp is binary).</summary>
        public SqlDbType SqlDbType
        {
            get { return _sqlDbType; }
            set
            {
                _sqlDbType = value;
                HasDbType = true;
                switch (value)
                {
                    case SqlDbType.BigInt: _dbType = DbType.Int64; break;
                    case SqlDbType.Int: _dbType = DbType.Int32; break;
                    case SqlDbType.SmallInt: _dbType = DbType.Int16; break;
                    case SqlDbType.TinyInt: _dbType = DbType.Byte; break;
                    case SqlDbType.Bit: _dbType = DbType.Boolean; break;
                    case SqlDbType.DateTime: _dbType = DbType.DateTime; break;
                    case SqlDbType.Float: _dbType = DbType.Double; break;
                    case SqlDbType.Real: _dbType = DbType.Single; break;
                    case SqlDbType.Decimal:
                    case SqlDbType.Money: _dbType = DbType.Decimal; break;
                    case SqlDbType.UniqueIdentifier: _dbType = DbType.Guid; break;
                    case SqlDbType.Timestamp:
                    case SqlDbType.Binary:
                    case SqlDbType.VarBinary:
                    case SqlDbType.Image: _dbType = DbType.Binary; break;
                    default: _dbType = DbType.String; break;
                }
            }
        }

        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbType = DbType.String;
            HasDbType = false;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            _items.Add(parameter);
            return parameter;
        }

        public SqlCeParameter Add(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        public SqlCeParameter Add(string parameterName, SqlDbType dbType)
        {
            return Add(new SqlCeParameter(parameterName, dbType));
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(parameterName, value);
        }

        public new SqlCeParameter this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public new SqlCeParameter this[string parameterName]
        {
            get { return _items[IndexOf(parameterName)]; }
            set { _items[IndexOf(parameterName)] = value; }
        }

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value)
        {
            _items.Add((SqlCeParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object v in values)
                Add(v);
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return _items.Contains(value as SqlCeParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return _items[IndexOf(parameterName)];
        }

        public override int IndexOf(object value)
        {
            return _items.IndexOf(value as SqlCeParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, (SqlCeParameter)value);
        }

        public override void Remove(object value)
        {
            _items.Remove(value as SqlCeParameter);
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _items.RemoveAt(IndexOf(parameterName));
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = (SqlCeParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _items[IndexOf(parameterName)] = (SqlCeParameter)value;
        }
    }
}
