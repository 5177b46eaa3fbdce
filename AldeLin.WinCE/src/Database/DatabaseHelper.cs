namespace AldeLin.Database
{
#if WindowsCE
    internal class DatabaseHelper : DatabaseHelperMS
    {
        public DatabaseHelper(ISQLConnection connection)
            : base(connection, false, null, DatabaseFileType.App, null) { }

        public override bool IsColumnIdentity(string tableName, string columnName)
        {
            //SqlCE supports only autoinc_increment
            string sql = "SELECT autoinc_increment FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName AND COLUMN_NAME = @ColumnName";
            using (ISQLCommand command = GetCommand(sql))
            {
                command.AddParameter("@TableName", tableName);
                command.AddParameter("@ColumnName", columnName);
                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        return !reader.IsDBNull(0);
                    }
                }
            }
            return false;
        }
    }
#endif
}
