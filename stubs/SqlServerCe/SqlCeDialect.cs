// Stand-in for the SQL dialect of SQL Server Compact: the statements the program writes for SQL CE are
// rewritten to SQLite's before they run. INFORMATION_SCHEMA views come from sqlite_master, TOP (n)
// becomes LIMIT n, ISNULL/LEN/GETDATE become IFNULL/LENGTH/CURRENT_TIMESTAMP, and a ROWVERSION column
// gets the database-wide, increasing, 8-byte big-endian value of SQL CE through triggers on its table.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        static SqlCeDialect()
        {
            // Any call to Init first runs this static constructor, so registering sqlce_bigendian
            // here is what lets Init's body stay empty.
            SqliteFunction.RegisterFunction(typeof(BigEndianFunction));
        }

        /// <summary>Registers the functions the rewritten statements use; call before a connection opens.</summary>
        internal static void Init()
        {
        }

        private static readonly Regex Top = new Regex(@"\bTOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\s+(\[[^\]]+\]|\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex RowVersionColumn = new Regex(@"(\[[^\]]+\]|\w+)\s+ROWVERSION\s+NOT\s+NULL", RegexOptions.IgnoreCase);

        internal static string ToSqlite(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b",
                "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table')", RegexOptions.IgnoreCase);
            // autoinc_increment is NULL for every column here, so no column shows as an identity
            // column, unlike the view in SQL Server Compact, which gives the increment of identity
            // columns.
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b",
                "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.type AS DATA_TYPE, NULL AS autoinc_increment FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table')",
                RegexOptions.IgnoreCase);
            // SQL Server Compact lists the constraints a table really has. Here every table gets
            // exactly one primary-key row, named PK_ plus the table name, whether or not it has a
            // key.
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b",
                "(SELECT name AS TABLE_NAME, 'PK_' || name AS CONSTRAINT_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE FROM sqlite_master WHERE type = 'table')",
                RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);

            Match top = Top.Match(sql);
            if (top.Success)
            {
                sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }

            Match table = CreateTable.Match(sql);
            Match rowVersion = RowVersionColumn.Match(sql);
            if (table.Success && rowVersion.Success)
            {
                string tableName = table.Groups[1].Value;
                string column = rowVersion.Groups[1].Value;
                string trigger = tableName.Trim('[', ']') + "_" + column.Trim('[', ']');
                string setValue = string.Format(
                    "UPDATE __SqlCeRowVersion SET Value = Value + 1; UPDATE {0} SET {1} = sqlce_bigendian((SELECT Value FROM __SqlCeRowVersion)) WHERE rowid = NEW.rowid;",
                    tableName, column);
                sql = sql.Remove(rowVersion.Index, rowVersion.Length).Insert(rowVersion.Index, column + " ROWVERSION NOT NULL DEFAULT x'0000000000000000'").TrimEnd().TrimEnd(';') + ";"
                    + "CREATE TABLE IF NOT EXISTS __SqlCeRowVersion (Value INTEGER NOT NULL);"
                    + "INSERT INTO __SqlCeRowVersion SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM __SqlCeRowVersion);"
                    + string.Format("CREATE TRIGGER [{0}_ins] AFTER INSERT ON {1} BEGIN {2} END;", trigger, tableName, setValue)
                    + string.Format("CREATE TRIGGER [{0}_upd] AFTER UPDATE ON {1} BEGIN {2} END;", trigger, tableName, setValue);
            }
            return sql;
        }

        /// <summary>sqlce_bigendian(n): the 8 bytes of n, most significant first, as SQL CE stores a rowversion.</summary>
        [SqliteFunction(Name = "sqlce_bigendian", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class BigEndianFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                ulong value = Convert.ToUInt64(args[0]);
                var bytes = new byte[8];
                for (int i = 7; i >= 0; i--)
                {
                    bytes[i] = (byte)(value & 0xFF);
                    value >>= 8;
                }
                return bytes;
            }
        }
    }
}
