/*
 * Opens the login settings database, a SQL Server Compact file kept in the login configuration
 * folder. Create builds the file path, creates an empty database when the file does not exist yet,
 * and returns a manager over a new connection. CreateConnection builds another connection to the
 * same file for the base class.
 */
using System.Data.SqlServerCe;
using AldeLin.Utils;
using AldeLin.Login;
using AldeLin.Printer;

namespace AldeLin.Database
{
    internal class LoginSettingDatabaseManager : LoginSettingDatabaseManagerBaseMS
    {
        private const string FILE_NAME = "_MN_AppSettings.sdf";
        protected LoginSettingDatabaseManager(SQLConnection connection, LoginConfiguration loginConfig)
            :base(connection, null, loginConfig)
        {
        }

        public static LoginSettingDatabaseManager Create(LoginConfiguration loginConfig)
        {
            var filename = MNPlatform.Inst.CreateFileHelper(loginConfig).GetLoginSettingDbFilePathInLoginConfigDir();
            var dsourc = "data source=" + MNPlatform.Inst.SystemFileHelper.GetFullPath(filename);
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(filename))
            {
                // CreateDatabase runs only when the file is missing, because SqlCeEngine refuses
                // to create over an existing file.
                var engine = new SqlCeEngine(dsourc);
                engine.CreateDatabase();
            }
            return new LoginSettingDatabaseManager(
                    new SQLConnection(new SqlCeConnection(dsourc)),
                    loginConfig);
        }

        /// <summary>
        /// Builds the same data source string as Create, but never creates the file.
        /// </summary>
        protected override ISQLConnection CreateConnection(LoginConfiguration loginConfig)
        {
            var filename = MNPlatform.Inst.CreateFileHelper(loginConfig).GetLoginSettingDbFilePathInLoginConfigDir();
            var dsourc = "data source=" + MNPlatform.Inst.SystemFileHelper.GetFullPath(filename);
            return new SQLConnection(new SqlCeConnection(dsourc));
        }

    }
}
