using System.Data.SqlServerCe;
using AldeLin.Utils;

namespace AldeLin.Database
{
    /// <summary>
    /// Settings manager for the device-wide appsettings.sdf file, not tied to an instance id or a
    /// type postfix.
    /// </summary>
    class SettingDBManager : SettingDBManagerBaseMS
    {
        protected SettingDBManager(SQLConnection connection, bool connectionOwned, DatabaseFileType dbFileType)
            : base(connection, connectionOwned, null, dbFileType, null)
        {
        }

        public static SettingDBManager Create(DatabaseFileType dbFileType)
        {
            // The existence check takes a relative name while the connection string uses the full
            // path, so both must refer to the same file.
            string cs = "data source=" + MNPlatform.Inst.SystemFileHelper.GetFullPath("appsettings.sdf");
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists("appsettings.sdf"))
            {
                // The database file is created only on first use; later starts open the existing
                // file.
                SqlCeEngine engine = new SqlCeEngine(cs);
                engine.CreateDatabase();
            }
            SQLConnection conn = new SQLConnection(new SqlCeConnection(cs));
            conn.Open();
            Trace.LogInfo("setting");
            // True hands ownership of the open connection to the manager.
            SettingDBManager dbManager = new SettingDBManager(conn, true, dbFileType);
            // Creates the Setting table from the create SQL, after the connection is open.
            new DatabaseHelper(conn).CreateTables(dbManager.TableName, dbManager.GetCreateSQLs(null));
            return dbManager;
        }
    }
}
