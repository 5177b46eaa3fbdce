/*
 * Provides SQL helpers built on the GetCommand of DBManagerBaseMS. Each method creates a command,
 * runs it and disposes the command and any reader before returning. It covers table and column
 * existence checks, and single-value queries that read the first row's first column. It also
 * covers one-time schema creation guarded by an existence check and table-name composition for
 * per-instance tables. A name-to-id counter table is read and written through GetLastId,
 * SetLastId, GetNextId, InsertLastId and ResetLastIds. Table and constraint names are put into the
 * SQL text by string formatting, and only names and codes used in WHERE clauses are passed as
 * parameters.
 */
using System;
using System.Data;
using System.Collections.Generic;
using AldeLin.Utils;

namespace AldeLin.Database
{
    public class DatabaseHelperMS : DBManagerBaseMS
    {
        public DatabaseHelperMS(ISQLConnection connection, bool connectionOwned, String aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
            : base(connection, null, connectionOwned, aldeLinInstanceId, dbFileType, dbTypePostFix) { }

        /// <summary>
        /// Uses false for connectionOwned.
        /// </summary>
        public DatabaseHelperMS(ISQLConnection connection, String aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
            : this(connection, false, aldeLinInstanceId, dbFileType, dbTypePostFix) { }

        public virtual void DeleteDataFromTable(string tableName)
        {
            // Removes every row but keeps the table. The name is wrapped in bracket notation
            // first.
            RunSql("DELETE FROM " + SQLScriptGeneratorBase.AddBracketNotation(tableName));
        }

        public bool CheckTableExists(string tableName)
        {
            using (ISQLCommand command = GetCommand("SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName"))
            {
                // The bracket notation is removed because the name is compared as a plain value
                // against INFORMATION_SCHEMA.TABLES.
                command.AddParameter("@TableName", SQLScriptGeneratorBase.RemoveBracketNotation(tableName));
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CheckColumnExists(string tableName, string column)
        {
            try
            {
                // The column's existence is tested by selecting it. An empty table still returns
                // true, and any exception, such as a missing column or table, is logged and
                // returns false.
                using (ISQLCommand command = GetCommand(String.Format("SELECT {0} FROM {1}",
                    SQLScriptGeneratorBase.AddBracketNotation(column), SQLScriptGeneratorBase.AddBracketNotation(tableName))))
                {
                    using (ISQLDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                Trace.LogError(ex);
                return false;
            }
        }

        public virtual bool IsColumnIdentity(string tableName, string columnName)
        {
            // Reads the SQL Server catalog. No matching row, or a NULL value, gives false.
            string sql = "SELECT is_identity FROM sys.columns WHERE [object_id] = object_id(@TableName) AND Name = @ColumnName";
            bool? isIdentity = null;
            using (ISQLCommand command = GetCommand(sql))
            {
                command.AddParameter("@TableName", tableName);
                command.AddParameter("@ColumnName", columnName);
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read() && !reader.IsDBNull(0))
                    {
                        isIdentity = reader.GetBoolean(0);
                    }
                }
            }
            return isIdentity ?? false;
        }

        public bool IsTableEmpty(string tableName)
        {
            // The table name is inserted as given, so any brackets must come from the caller.
            // IsEmpty adds them itself.
            using (ISQLCommand command = GetCommand("SELECT COUNT(*) FROM " + tableName))
            {
                return (int)command.ExecuteScalar() == 0;
            }
        }

        public void RunSql(string sql)
        {
            using (ISQLCommand command = GetCommand(sql))
            {
                command.ExecuteNonQuery();
            }
        }

        public String RunQueryString(string sql)
        {
            using (ISQLCommand command = GetCommand(sql))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first row's first column is read. A query that returns no rows
                        // gives null.
                        return reader.GetString(0);
                    }
                }
            }
            return null;
        }

        public int? RunQueryInt(string sql)
        {
            using (ISQLCommand command = GetCommand(sql))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL value and an empty result both return null, so callers cannot
                        // tell them apart.
                        if (reader.IsDBNull(0))
                            return null;
                        return reader.GetInt32(0);
                    }
                }
            }
            return null;
        }

        public bool? RunQueryBool(string sql)
        {
            using (ISQLCommand command = GetCommand(sql))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0))
                            return null;
                        return reader.GetBoolean(0);
                    }
                }
            }
            return null;
        }

        public IList<string> RunQuery(string sql, int columnIndex)
        {
            var result = new List<string>();
            using (ISQLCommand command = GetCommand(sql))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Collects one string per row from the given column index, and returns an
                        // empty list when there are no rows.
                        result.Add(reader.GetString(columnIndex));
                    }
                }
            }
            return result;
        }

        public IList<string> RunQuery(string sql, string columnName)
        {
            var result = new List<string>();
            using (ISQLCommand command = GetCommand(sql))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads the column by name and casts it to string for each row.
                        result.Add((string)reader[columnName]);
                    }
                }
            }
            return result;
        }

        public bool CreateTables(string checkExistsTableName, string[] executingSqls)
        {
            // The whole script runs only when the marker table is missing. Returns false if it
            // already exists, and true after every statement has run in order.
            if (CheckTableExists(checkExistsTableName))
            {
                return false;
            }
            foreach (string sql in executingSqls)
            {
                using (ISQLCommand command = GetCommand(sql))
                {
                    command.CommandType = SQLCommandType.Text;
                    command.ExecuteNonQuery();
                }
            }
            return true;
        }

        public bool IsEmpty(string tableName)
        {
            string sql = "SELECT Count(*) FROM " + SQLScriptGeneratorBase.AddBracketNotation(tableName);
            using (ISQLCommand command = GetCommand(sql))
            {
                int rowCount = (int)command.ExecuteScalar();
                return rowCount == 0;
            }
        }

        public static string BuildTableName(string pureTableName, string aldeLinInstanceId, string dbFileType, string dbTypePostFix, bool addBracketNotation)
        {
            // Example: instance "A1", file type "App", table "Card" and postfix "X" give
            // "A1_App_Card_X". A null postfix gives "A1_App_Card". A null or empty instance id
            // returns the pure table name, bracketed if requested.
            if (string.IsNullOrEmpty(aldeLinInstanceId))
            {
                return addBracketNotation ? SQLScriptGeneratorBase.AddBracketNotation(pureTableName) : pureTableName;
            }
            string resultTableName = string.Format("{0}_{1}_{2}{3}", aldeLinInstanceId, dbFileType, pureTableName, dbTypePostFix != null ? "_" + dbTypePostFix : "");
            return addBracketNotation ? SQLScriptGeneratorBase.AddBracketNotation(resultTableName) : resultTableName;
        }

        public static string InsertTableNameToSql(string sql, string tableName)
        {
            // The SQL must use {0} as the table placeholder. Any other literal braces in it would
            // have to be doubled for String.Format.
            return String.Format(sql, tableName);
        }

        //MSSQL specific

        public string GetPrimaryKeyConstraintName(string tableName)
        {
            // Returns the first primary-key constraint name for the table, or null if it has none.
            string sql = "SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @TableName AND CONSTRAINT_TYPE = 'PRIMARY KEY'";
            using (ISQLCommand command = GetCommand(sql))
            {
                command.AddParameter("@TableName", tableName);
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        return reader.GetString(0);
                    }
                }
            }
            return null;
        }

        public void DropConstraint(string tableName, string constraintName)
        {
            // Both names are inserted as given, without bracket notation.
            string sql = string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", tableName, constraintName);
            RunSql(sql);
        }

        public int? GetLastId(string tableName, string key)
        {
            // The counter table holds Name and Id columns, with one row per key.
            string sqlGetLastId = String.Format("SELECT Id FROM {0} WHERE Name = @Name", tableName);
            using (ISQLCommand command = GetCommand(sqlGetLastId))
            {
                command.AddParameter("@Name", key);
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0))
                            return null;
                        return reader.GetInt32(0);
                    }
                }
            }
            return null;
        }

        public int? GetNextId(string tableName, string key)
        {
            // Example: if the stored Id is 41, then 42 is written back and returned. A missing key
            // returns null and writes nothing. The read and the update are separate statements.
            int? nextCardId = GetLastId(tableName, key);
            if (!nextCardId.HasValue)
                return null;
            nextCardId = nextCardId.Value + 1;
            SetLastId(tableName, key, nextCardId.Value);
            return nextCardId;
        }

        public void SetLastId(String tableName, string key, int nextCardId)
        {
            // The new id is formatted into the SQL text and the key is passed as a parameter. If
            // no row matches, nothing is changed.
            string sqlSetLastId = String.Format("UPDATE {0} SET Id = {1} WHERE Name = @Name", tableName, nextCardId);
            using (ISQLCommand command = GetCommand(sqlSetLastId))
            {
                command.AddParameter("@Name", key);
                command.ExecuteNonQuery();
            }
        }

        public IDictionary<string, int> GetLastIds(string tableName)
        {
            var lastIds = new Dictionary<string, int>();
            using (ISQLCommand command = GetCommand(string.Format("SELECT * FROM {0}", tableName)))
            {
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 is read as the key and column 1 as the id, so this depends on
                        // the table's column order. If a key appears twice, the later row wins.
                        lastIds[reader.GetString(0)] = reader.GetInt32(1);
                    }
                }
            }
            return lastIds;
        }

        public void ResetLastIds(string tableName, IDictionary<string, int> lastIds)
        {
            // Replaces the table's contents: every row is deleted, then each pair is inserted
            // again.
            DeleteDataFromTable(tableName);
            foreach (KeyValuePair<string,int> kvp in lastIds)
            {
                InsertLastId(tableName, kvp.Key, kvp.Value);
            }
        }

        public void InsertLastId(string tableName, string key, int value)
        {
            string sqlInsertLastId = String.Format("INSERT INTO {0} (Id, Name) VALUES ({1}, @Name)", tableName, value);
            using (ISQLCommand command = GetCommand(sqlInsertLastId))
            {
                command.AddParameter("@Name", key);
                command.ExecuteNonQuery();
            }
        }
    }
}
