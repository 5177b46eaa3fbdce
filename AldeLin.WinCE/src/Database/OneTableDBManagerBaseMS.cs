/*
 * Base for data managers that own a single table. Subclasses supply the bare table name and a
 * CREATE statement written without it, and these helpers combine them with a database-type postfix
 * to produce the concrete table name and SQL.
 */
using AldeLin.Utils;

namespace AldeLin.Database
{
    public abstract class OneTableDBManagerBaseMS : DBManagerBaseMS
    {
        /// <summary>
        /// Passes null as the base's second constructor argument and forwards every other argument
        /// unchanged.
        /// </summary>
        public OneTableDBManagerBaseMS(ISQLConnection connection, bool connectionOwned, string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix) :
            base(connection, null, connectionOwned, aldeLinInstanceId, dbFileType, dbTypePostFix)
        {
        }

        #region Abstract members
        public abstract string PureTableName { get; }
        public abstract string CreateSQLWithoutTableName { get; }
        #endregion

        public string[] GetCreateSQLs(string dbTypePostFix)
        {
            return new string[] { InsertTableNameToSql(this.CreateSQLWithoutTableName, dbTypePostFix) };
        }

        public string[] GetTableNames(string dbTypePostFix)
        {
            return new string[] { BuildTableName(PureTableName, dbTypePostFix) };
        }

        /// <summary>
        /// Uses the postfix stored by the base, whereas GetTableNames and GetCreateSQLs take the
        /// postfix as an argument, so they can build names and SQL for a different postfix.
        /// </summary>
        public virtual string TableName { get { return BuildTableName(); } }

        public virtual string BuildTableName()
        {
            return BuildTableName(PureTableName, base._DbTypePostFix);
        }

        protected string InsertTableNameToSql(string sql)
        {
            return DatabaseHelperMS.InsertTableNameToSql(sql, BuildTableName());
        }

        protected string InsertTableNameToSql(string sql, string dbTypePostFix)
        {
            return DatabaseHelperMS.InsertTableNameToSql(sql, BuildTableName(PureTableName, dbTypePostFix));
        }
    }
}
