namespace AldeLin.Database
{
    /// <summary>
    /// Locates the database copies (live 1, live 2, backup) by their type postfix and copies or
    /// deletes them; Init must run before the other calls.
    /// </summary>
    public interface IDatabaseBackupHandler
    {
        void Init();
        /// <summary>
        /// Switches the copy this handler stands for.
        /// </summary>
        void ChangeDbType(string dbTypePostfix);
        void DeleteDatabase(string dbName);
        void Copy(IDatabaseManager srcDatabaseManager, IDatabaseManager dstDatabaseManager);
    }
}
