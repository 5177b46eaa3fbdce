using AldeLin.Database;

namespace AldeLin
{
    /// <summary>
    /// The databases of the logged-in session: the active live one and the backup.
    /// </summary>
    public interface ISessionManager
    {
        IDatabaseManager DatabaseManager { get; }
        IDatabaseManager BackupDatabaseManager { get; }
    }
}
