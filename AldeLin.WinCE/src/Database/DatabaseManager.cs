/*
 * Gives the app its SQL Server CE database on Windows CE. The constructor hands the base class a
 * file-based backup handler built from the "sdf" extension, a postfix derived from the database
 * type, and the login configuration. Create then runs Initialize on the new manager.
 * InitDbAndConnection turns the handler's file path into a connection string, creates an empty
 * database file when none exists, and returns a wrapped connection. The factory overrides supply
 * the card and change log managers.
 */
using System;
using System.Data.SqlServerCe;
using AldeLin.Login;
using AldeLin.Utils;

namespace AldeLin.Database
{
    class DatabaseManager : DatabaseManagerMS
    {
        public DatabaseBackupHandlerFile DbHandlerFile
        {
            // The cast works because the constructor passes a DatabaseBackupHandlerFile to the
            // base class; any other handler type stored there would make this throw
            // InvalidCastException.
            get { return (DatabaseBackupHandlerFile) DatabaseBackupHandler; }
        }

        public DatabaseManager(DatabaseType dbType, LoginConfiguration loginConfig)
            : base(new DatabaseBackupHandlerFile("sdf", GetDbTypePostFix(dbType), loginConfig), null, dbType)
        { }

        public static IDatabaseManager Create(DatabaseType dbType, LoginConfiguration loginConfig)
        {
            var manager = new DatabaseManager(dbType, loginConfig);
            // Create both constructs and initializes the manager. A manager built with the
            // constructor alone has not had Initialize run.
            manager.Initialize();
            return manager;
        }

        protected override ICardDBManager<ISQLTransaction> CreateCardDBManager(ISQLConnection connection, ISQLConnection nextIdConnection, string aldeLinInstanceId, string dbTypePostFix)
        {
            // Only the connection is passed on; the next-id connection, instance id and postfix
            // are not given to the card manager.
            return new CardDBManager(connection, false);
        }

        protected override IChangeLogDBManager<ISQLTransaction> CreateChangeLogDBManager(ISQLConnection connection, ISQLConnection nextIdConnection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
        {
            return new ChangeLogDbManager(connection, nextIdConnection, connectionOwned, aldeLinInstanceId, dbTypePostFix);
        }

        protected override ISQLConnection InitDbAndConnection(out ISQLConnection nextIdConnection)
        {
            // The path is expanded to a full path so the connection string does not depend on the
            // current directory.
            string strConnection = String.Format("data source={0}", AldeLin.Utils.MNPlatform.Inst.SystemFileHelper.GetFullPath(DbHandlerFile.DbFilePath));

            // The database is created only when the file is missing, so an existing file and its
            // data are kept as they are.
            if (!AldeLin.Utils.MNPlatform.Inst.SystemFileHelper.IsFileExists(DbHandlerFile.DbFilePath))
            {
                SqlCeEngine engine = new SqlCeEngine(strConnection);
                engine.CreateDatabase();
            }

            // No separate next-id connection is used here; the out parameter is always null.
            nextIdConnection = null;

            // The SqlCeConnection is created here but not opened.
            return new SQLConnection(new SqlCeConnection(strConnection));
        }
    }
}
