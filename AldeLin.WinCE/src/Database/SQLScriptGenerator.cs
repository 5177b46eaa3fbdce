/*
 * Builds SQL text for the per-page card tables, which store one row per card: the table
 * definition, a key index, parameterized insert and update statements, and a fixed sequence of
 * ALTER scripts that rebuilds CardId as a plain integer primary key. Column types and table names
 * come from overrides of hooks declared in SQLScriptGeneratorBase, which composes the rest of each
 * statement. Every value is passed as a parameter named "@" plus the column name, so callers must
 * bind parameters under those same names. A separate set of format strings maintains a table
 * holding one last-used Id per Name.
 */
using System;
using System.Text;
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    public class SQLScriptGenerator : SQLScriptGeneratorBase
    {
        public const string SELECT_SQL_LAST_ID = "SELECT Id FROM {0} WHERE Name = '{1}'";
        public const string SELECT_SQL_LAST_ID_ALL = "SELECT * FROM {0}";
        public const string UPDATE_SQL_LAST_ID = "UPDATE {0} SET Id = {1} WHERE Name = '{2}'";
        /// <summary>
        /// Seeds the counter for a name from the highest value in another table's column; ISNULL
        /// turns the MAX of an empty table into 0.
        /// </summary>
        public const string INSERT_SQL_LAST_ID_FROM_TABLE = "INSERT INTO {0} (Id, Name) SELECT ISNULL(MAX({1}), 0), '{2}' FROM {3}";
        public const string INSERT_SQL_LAST_ID = "INSERT INTO {0} (Id, Name) VALUES ({1}, '{2}')";
        /// <summary>
        /// Name is the primary key, so the table holds at most one Id per name, and a new row
        /// starts at 0 unless an Id is given.
        /// </summary>
        public const string CREATE_SQL_LAST_ID = "CREATE TABLE {0} \r\n\t\t\t(\r\n\t\t\t\tName NVARCHAR(75) PRIMARY KEY,\r\n\t\t\t\tId INT DEFAULT 0\r\n\t\t\t);";

        #region singleton
        /// <summary>
        /// Created on first read of Instance and reused for all later calls.
        /// </summary>
        private static SQLScriptGenerator __Instance;

        public static SQLScriptGenerator Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = new SQLScriptGenerator();
                }
                return __Instance;
            }
        }
        #endregion

        /// <summary>
        /// Columns appear in a fixed order: CardId, NAVKey, one column per page field, the four
        /// parent-link columns, then MarkedForDelete. Each field column fragment begins with its
        /// own comma, so no separator is added in the loop.
        /// </summary>
        public string GenerateCardCreateTableScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            string tableName = GetTableName(page, aldeLinInstanceId, dbTypePostFix);
            sql.AppendFormat("CREATE TABLE {0}", tableName);
            sql.AppendFormat(" ({0} INTEGER PRIMARY KEY", "CardId");
            sql.AppendFormat(", {0} NVARCHAR(250)", "NAVKey");

            List<Field> fields = page.Fields;
            foreach (Field field in fields)
            {
                sql.AppendFormat(GenerateFieldColumnScript(field));
            }

            sql.AppendFormat(",\n{0} NVARCHAR(100),\n{1} INT,\n{2} NVARCHAR(100),\n{3} INT",
                "ParentPageName",
                "ParentCardId",
                "ParentFieldName", "ParentRelationNo");
            // MarkedForDelete is NOT NULL with a default of 0, and GenerateCardInsertScript never
            // lists it, so new rows always start unmarked.
            sql.AppendFormat(",\n{0} BIT DEFAULT 0 NOT NULL", "MarkedForDelete");
            sql.Append(");\n");
            return sql.ToString();
        }

        /// <summary>
        /// Indexes only the fields flagged IsKeyField, in page order. The first one is written
        /// without a comma. For key fields A and B the list reads ([A], [B]).
        /// </summary>
        public string GenerateCardTableIndexScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            string tableName = GetTableName(page.Name, aldeLinInstanceId, dbTypePostFix);

            StringBuilder script = new StringBuilder();
            // The index name is formed from the unbracketed table name so that the prefix lands
            // inside the brackets rather than in front of them.
            script.AppendFormat(" CREATE INDEX {0} ON {1} ", AddBracketNotation("KeyIndex_" + RemoveBracketNotation(tableName)), AddBracketNotation(tableName));
            script.Append("(");
            bool first = true;
            foreach (Field field in page.Fields)
            {
                if (!field.IsKeyField) continue;

                if (!first)
                {
                    script.Append(", ");
                }
                else
                {
                    first = false;
                }
                script.Append(AddBracketNotation(field.Name));
            }
            script.Append(");\n");
            return script.ToString();
        }

        /// <summary>
        /// First of four scripts that rebuild CardId: add the temporary column, drop CardId, add it
        /// back as a plain INTEGER NOT NULL column, then make it the primary key. The constraint
        /// must come last because it refers to the re-added column.
        /// </summary>
        public string GenerateRemoveAutoIncNewTempColumnScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            return string.Format("ALTER TABLE {0} ADD {1} INTEGER NOT NULL DEFAULT -1;", GetTableName(page, aldeLinInstanceId, dbTypePostFix), GetTempCardIdColumnName());
        }

        public string GenerateRemoveAutoIncDropCardIdScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            return string.Format("ALTER TABLE {0} DROP COLUMN {1};", GetTableName(page, aldeLinInstanceId, dbTypePostFix), "CardId");
        }

        public string GenerateRemoveAutoIncAddCardIdScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            // The re-added column defaults to -1, the same as the temporary column, so both are
            // filled in existing rows until they receive real values.
            return string.Format("ALTER TABLE {0} ADD {1} INTEGER NOT NULL DEFAULT -1;", GetTableName(page, aldeLinInstanceId, dbTypePostFix), "CardId");
        }

        public string GenerateRemoveAutoIncCreatePrimaryConstraintScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            // The constraint name is "PK_" plus the table name without brackets, wrapped in
            // brackets again.
            return string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2});",
                GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                AddBracketNotation("PK_" + RemoveBracketNotation(GetTableName(page.Name, aldeLinInstanceId, dbTypePostFix))), "CardId");
        }

        public string GenerateCardInsertScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            StringBuilder sqlValues = new StringBuilder();

            sql = sql.AppendFormat("INSERT INTO {0} (", GetTableName(page, aldeLinInstanceId, dbTypePostFix));

            CollectInsertSqlValue(sql, sqlValues, "CardId", true);
            CollectInsertSqlValue(sql, sqlValues, "NAVKey");

            foreach (Field field in page.Fields)
            {
                if (IsColumnField(field))
                {
                    CollectInsertSqlValue(sql, sqlValues, field.Name);
                }
            }

            CollectInsertSqlValue(sql, sqlValues, "ParentPageName");
            CollectInsertSqlValue(sql, sqlValues, "ParentCardId");
            CollectInsertSqlValue(sql, sqlValues, "ParentFieldName");
            CollectInsertSqlValue(sql, sqlValues, "ParentRelationNo");

            sql.AppendFormat(") VALUES({0})", sqlValues);
            return sql.ToString();
        }

        private void CollectInsertSqlValue(StringBuilder sql, StringBuilder sqlValues, string column)
        {
            CollectInsertSqlValue(sql, sqlValues, column, false);
        }

        /// <summary>
        /// The first flag leaves out the leading ", " separator; only CardId, which opens the list,
        /// passes true.
        /// </summary>
        private void CollectInsertSqlValue(StringBuilder sql, StringBuilder sqlValues, string column, bool first)
        {
            if (first)
            {
                sql.AppendFormat("{0}", AddBracketNotation(column));
                sqlValues.AppendFormat("{0}", GetColumnId(column));
                return;
            }

            sql.AppendFormat(", {0}", AddBracketNotation(column));
            sqlValues.AppendFormat(", {0}", GetColumnId(column));
        }

        /// <summary>
        /// Key fields are left out of the SET list here because MakeKeysWhere uses the dataItem's
        /// keys to locate the row. When notDeletedOnly is true, a condition from
        /// MakeDeletedCondition(false) is appended after the key filter.
        /// </summary>
        public string GenerateCardUpdateScript(Page page, string aldeLinInstanceId, string dbTypePostFix, DataItem dataItem, bool notDeletedOnly)
        {
            StringBuilder sql = GenerateCardUpdateWithoutConditionSql(page, false, aldeLinInstanceId, dbTypePostFix);
            sql.Append(MakeKeysWhere(page, dataItem));
            if (notDeletedOnly) sql.Append(MakeDeletedCondition(false));
            return sql.ToString();
        }

        public string GenerateCardUpdateByCardIdSql(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            StringBuilder sql = GenerateCardUpdateWithoutConditionSql(page, true, aldeLinInstanceId, dbTypePostFix);
            sql.Append(MakeCardIdWhere());
            return sql.ToString();
        }

        private StringBuilder GenerateCardUpdateWithoutConditionSql(Page page, bool forKeyFieldsAlso, string aldeLinInstanceId, string dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            // NAVKey is always set first, so every field that follows can begin with ", ".
            sql.AppendFormat("UPDATE {0} SET {1} = {2}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), "NAVKey", GetColumnId("NAVKey"));

            foreach (Field field in page.Fields)
            {
                if (IsColumnField(field) && (forKeyFieldsAlso || !field.IsKeyField))
                {
                    {
                        sql.AppendFormat(", {0} = {1}", AddBracketNotation(field.Name), GetColumnId(field.Name));
                    }
                }
            }
            return sql;
        }

        public string GenerateUpdateSqlForKey(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            // Finds rows by their old key through @OldNAVKey and gives them the new NAVKey. LIKE
            // is used with '!' as escape character, so wildcard characters in the old key value
            // escaped by EscapeLikeValue match only themselves.
            return string.Format("UPDATE {0} SET {1} = {2} WHERE {1} LIKE {3} ESCAPE '!'", GetTableName(page, aldeLinInstanceId, dbTypePostFix), "NAVKey", GetColumnId("NAVKey"), GetOldKeyColumnId());
        }

        public string GenerateUpdateSqlForKeyByPageAndCardId(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
            return string.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), "NAVKey", GetColumnId("NAVKey"), "CardId", GetColumnId("CardId"));
        }

        /// <summary>
        /// Replaces NULL with an empty string in a single field column across all rows of the page
        /// table.
        /// </summary>
        public string GenerateUpdateSqlForNullValues(Page page, AldeLin.Model.Configuration.Field field, string aldeLinInstanceId, string dbTypePostFix)
        {
            return string.Format("UPDATE {0} SET {1} = '' WHERE {1} IS NULL", GetTableName(page, aldeLinInstanceId, dbTypePostFix), AddBracketNotation(field.Name));
        }

        #region SQL constants

        public override string GetColumnId(string name)
        {
            return "@" + name;
        }

        public static string GetOldKeyColumnId()
        {
            return "@OldNAVKey";
        }

        public string GetColumnId(string name, int index)
        {
            return GetColumnId(name) + index;
        }

        public override string GetColumnId(string name, Dictionary<string, int> lastColIdIndices)
        {
            int index = 1;
            if (lastColIdIndices.ContainsKey(name))
            {
                index = lastColIdIndices[name];
                index++;    //To make a new one
            }
            lastColIdIndices[name] = index;    //For next call
            return GetColumnId(name, index);
        }
        #endregion

        #region overrides

        protected override string MakeOptionColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " NVARCHAR(100)";
        }

        protected override String MakeBooleanColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " bit";
        }

        protected override String MakeDecimalColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " FLOAT";
        }

        /// <summary>
        /// A positive DataLength gives a bounded column, so a DataLength of 30 gives ", [Name]
        /// NVARCHAR(30)". A length of 0 or less falls back to NTEXT.
        /// </summary>
        protected override string MakeTextColumn(Field field)
        {
            if (field.DataLength > 0)
            {
                return string.Format(", {0} NVARCHAR({1})", AddBracketNotation(field.Name), field.DataLength);
            }
            else
            {
                return string.Format(", {0} NTEXT", AddBracketNotation(field.Name));
            }
        }

        /// <summary>
        /// The row limit is written as TOP (n) in front of the selected columns, so the postfix
        /// stays empty.
        /// </summary>
        protected override string MakeLimitPrefix(int limit)
        {
            return MakeLimit(limit);
        }

        protected override string MakeLimitPostfix(int limit)
        {
            return string.Empty;
        }

        private static string MakeLimit(int limit)
        {
            // A limit of 0 means no limit, and no TOP clause is written.
            if (limit == 0) return string.Empty;
            return string.Format("TOP ({0})", limit);
        }

        /// <summary>
        /// Time values are stored as 64-bit integers, not as a date column.
        /// </summary>
        protected override String MakeTimeColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " bigint";
        }

        protected override string MakeKeyNotSetCondition()
        {
            // Starts with AND, so it can only be appended to a WHERE clause that already exists.
            // It keeps rows whose NAVKey is neither NULL nor empty.
            return string.Format("AND ([{0}] IS NOT NULL AND LEN([{0}]) > 0)", "NAVKey");
        }

        protected override void AppendEqualOperatorNoCaseString(StringBuilder sql, FilterSearchType filterSearchType)
        {
            /* do nothing - the database is already case insensitive */
        }

        protected override string GetTableName(string pageName, string aldeLinInstanceId, string dbTypePostFix)
        {
            // Every table name is built with the Config file type and the final argument true,
            // whatever the page, combined with the instance id and the type postfix passed in.
            return DatabaseHelperMS.BuildTableName(pageName, aldeLinInstanceId, DatabaseFileType.Config.ToString(), dbTypePostFix, true);
        }
        #endregion
    }
}
