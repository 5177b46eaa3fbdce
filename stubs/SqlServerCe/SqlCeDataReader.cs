// Stand-in for System.Data.SqlServerCe.SqlCeDataReader, SqlCeResultSet and SqlCeUpdatableRecord (SQL Server
// Compact): readers over an SQLite reader (Mono.Data.Sqlite). An updatable result set of a TableDirect
// command inserts its records into the table, the values in the table's column order.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            _command = command;
            _inner = inner;
        }

        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(_inner.GetOrdinal(name)); } }

        public override bool Read() { return _inner.Read(); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(_inner.GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(_inner.GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(_inner.GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(_inner.GetValue(ordinal)); }
        public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(_inner.GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(_inner.GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(_inner.GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(_inner.GetValue(ordinal)); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return (string)_inner.GetValue(ordinal); }
        public override object GetValue(int ordinal) { return ToSqlCe(_inner.GetValue(ordinal), _inner.GetDataTypeName(ordinal)); }

        /// <summary>
        /// SQLite gives every integer as a long; SQL CE gives an INT or INTEGER column, and a computed value such
        /// as COUNT(*) or MAX of an int column, as an int.
        /// </summary>
        internal static object ToSqlCe(object value, string declaredType)
        {
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue
                && (string.IsNullOrEmpty(declaredType) || declaredType.Equals("INT", StringComparison.OrdinalIgnoreCase) || declaredType.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)))
                return (int)(long)value;
            return value;
        }
        /// <summary>
        /// These values come straight from SQLite, so integers stay long here, while GetValue turns
        /// them into int through ToSqlCe.
        /// </summary>
        public override int GetValues(object[] values) { return _inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, false); }

        public override void Close()
        {
            _inner.Close();
            _command.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeResultSet : SqlCeDataReader
    {
        private readonly SqlCeCommand _command;
        private readonly ResultSetOptions _options;
        private readonly int _columnCount;

        internal SqlCeResultSet(SqlCeCommand command, SqliteCommand innerCommand, SqliteDataReader inner, ResultSetOptions options)
            : base(innerCommand, inner)
        {
            _command = command;
            _options = options;
            _columnCount = inner.FieldCount;
        }

        public bool Updatable
        {
            get { return (_options & ResultSetOptions.Updatable) != 0; }
        }

        /// <summary>A new record with one empty value per column of the result set.</summary>
        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(_columnCount);
        }

        /// <summary>Adds the record as a new row of the command's table; values not set are left to the column's default.</summary>
        public void Insert(SqlCeUpdatableRecord record)
        {
            // In this stub only a TableDirect command's result set accepts inserts, while SQL CE
            // also inserts through an updatable result set opened from a query on one table.
            if (!Updatable || _command.CommandType != CommandType.TableDirect)
                throw new InvalidOperationException("The result set is not updatable.");
            List<string> columns = new List<string>();
            using (SqliteCommand info = _command.Connection.Inner.CreateCommand())
            {
                info.CommandText = "PRAGMA table_info([" + _command.CommandText + "])";
                if (_command.Transaction != null)
                    info.Transaction = _command.Transaction.Inner;
                using (SqliteDataReader r = info.ExecuteReader())
                    while (r.Read())
                        columns.Add(Convert.ToString(r["name"]));
            }
            StringBuilder names = new StringBuilder(), values = new StringBuilder();
            using (SqliteCommand insert = _command.Connection.Inner.CreateCommand())
            {
                if (_command.Transaction != null)
                    insert.Transaction = _command.Transaction.Inner;
                for (int i = 0; i < record.FieldCount && i < columns.Count; i++)
                {
                    if (!record.IsSet(i))
                        continue;
                    if (names.Length > 0)
                    {
                        names.Append(", ");
                        values.Append(", ");
                    }
                    names.Append('[').Append(columns[i]).Append(']');
                    values.Append("@v").Append(i);
                    insert.Parameters.Add(new SqliteParameter("@v" + i, record.GetValue(i) ?? DBNull.Value));
                }
                insert.CommandText = "INSERT INTO [" + _command.CommandText + "] (" + names + ") VALUES (" + values + ")";
                insert.ExecuteNonQuery();
            }
        }
    }

    public sealed class SqlCeUpdatableRecord
    {
        private readonly object[] _values;
        private readonly bool[] _set;

        internal SqlCeUpdatableRecord(int fieldCount)
        {
            _values = new object[fieldCount];
            _set = new bool[fieldCount];
        }

        public int FieldCount
        {
            get { return _values.Length; }
        }

        public void SetValue(int ordinal, object value)
        {
            _values[ordinal] = value;
            _set[ordinal] = true;
        }

        public object GetValue(int ordinal)
        {
            return _values[ordinal];
        }

        internal bool IsSet(int ordinal)
        {
            return _set[ordinal];
        }

        public object this[int ordinal]
        {
            get { return GetValue(ordinal); }
            set { SetValue(ordinal, value); }
        }
    }
}
