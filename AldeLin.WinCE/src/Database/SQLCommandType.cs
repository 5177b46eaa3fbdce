namespace AldeLin.Database
{
    public enum SQLCommandType
    {
        /// <summary>
        /// Values match System.Data.CommandType.
        /// </summary>
        Text            = 1,
        StoredProcedure = 4,    // SQL Stored Procedure
        TableDirect     = 512   // Provides the name of a table 
    };
}
