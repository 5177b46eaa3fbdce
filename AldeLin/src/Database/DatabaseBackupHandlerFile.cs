/*
 * Maps each database type postfix to a file path and moves database files by copying, deleting and
 * restoring them through the platform file helper. Init has to run before any path-based member,
 * because it fills the dictionary that DbFilePath and every copy, restore and delete method looks
 * up. The postfix given at construction or by ChangeDbType picks which path DbFilePath returns.
 * Copy closes two database managers, replaces the destination file with the source file, and then
 * initializes both again. A static helper lists files under the older bare names, leaving out
 * executables and libraries.
 */
using AldeLin.Login;
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public class DatabaseBackupHandlerFile : IDatabaseBackupHandler
    {
        public const string DB_TEMP_DIR_NAME = "DbTemp";
        public const string DB_FILE_NAME_PREFIX = "AldeLin";

        protected MNPlatform __Platform;
        private string _DbFileExt;
        private string _DbTypePostfix;
        private LoginConfiguration _LoginConfig;
        /// <summary>
        /// Used by GetFilesInOldPlace, which drops any file ending in one of these extensions, in
        /// any letter case.
        /// </summary>
        private static readonly string[] DB_NAME_INVALID_EXTENSION = new string[] { "exe", "dll" };

        public string DbFilePath
        {
            // Throws KeyNotFoundException if Init has not run yet, or if the current postfix is
            // not one of DatabaseManagerUtils.DB_TYPE_POSTFIXES.
            get { return _DbPathesByName[_DbTypePostfix]; }
        }
        /// <summary>
        /// Keyed by postfix ("1", "2", "backup"), not by file name, so every method here that takes
        /// a name expects one of those postfixes.
        /// </summary>
        protected Dictionary<string, string> _DbPathesByName = new Dictionary<string, string>();

        private const string DB_NAME = "AldeLin";
        private const string DB_BACKUP_NAME = "AldeLin_backup";
        private const string DB_TEMP_NAME = "AldeLin_temp";
        
        // dbTypePostfix: "1", "2", "backup"
        public DatabaseBackupHandlerFile(string dbFileExt, string dbTypePostfix, LoginConfiguration loginConfig)
        {
            _DbFileExt = dbFileExt;
            _DbTypePostfix = dbTypePostfix;
            _LoginConfig = loginConfig;
        }

        /// <summary>
        /// Only changes which entry DbFilePath returns; no paths are rebuilt, so the new postfix
        /// must already be a key that Init added.
        /// </summary>
        public void ChangeDbType(string dbTypePostfix)
        {
            _DbTypePostfix = dbTypePostfix;
        }

        public void Init()
        {
            __Platform = MNPlatform.Inst;
            foreach (string dbTypePostfix in DatabaseManagerUtils.DB_TYPE_POSTFIXES)
            {
                string dbFileName;
                if (dbTypePostfix == "1")
                {
                    // The first live copy keeps the bare name, so "1" with extension "db" gives
                    // "AldeLin.db" while "2" gives "AldeLin_2.db".
                    dbFileName = string.Format("{0}.{1}", DB_NAME, _DbFileExt);
                }
                else
                {
                    dbFileName = string.Format("{0}_{1}.{2}", DB_NAME, dbTypePostfix, _DbFileExt);
                }
                // Only the file name is built here; the folder comes from the file helper created
                // for the login configuration.
                _DbPathesByName[dbTypePostfix] = __Platform.CreateFileHelper(_LoginConfig).GetDbFilePath(dbFileName);
            }
            
            // The temp directory is created only when it is missing, so calling Init again does
            // not fail on it.
            if (!__Platform.SystemFileHelper.IsDirecoryExists(DB_TEMP_DIR_NAME))
            {
                __Platform.SystemFileHelper.CreateDirectory(DB_TEMP_DIR_NAME);
            }
        }

        public void BackupDatabase(string dbName, string backupDbName)
        {
            __Platform.SystemFileHelper.CopyFile(_DbPathesByName[dbName], _DbPathesByName[backupDbName]);
        }

        /// <summary>
        /// Returns without doing anything when the backup file is absent, whereas RestoreDatabase
        /// copies without checking.
        /// </summary>
        public void RestoreDatabaseIfExists(string backupDbName, string dbName)
        {
            string backupDbPath = _DbPathesByName[backupDbName];
            if (!__Platform.SystemFileHelper.IsFileExists(backupDbPath))
            {
                return;
            }
            __Platform.SystemFileHelper.CopyFile(backupDbPath, _DbPathesByName[dbName]);
        }

        public void RestoreDatabase(string backupDbName, string dbName)
        {
            __Platform.SystemFileHelper.CopyFile(_DbPathesByName[backupDbName], _DbPathesByName[dbName]);
        }

        public void DeleteDatabase(string dbName)
        {
            __Platform.SystemFileHelper.DeleteFile(_DbPathesByName[dbName]);
        }

        /// <summary>
        /// Both databases are closed before their files are touched and initialized again
        /// afterwards. The casts require both managers to use this file-based handler, or an
        /// InvalidCastException is thrown.
        /// </summary>
        public void Copy(IDatabaseManager srcDatabaseManager, IDatabaseManager dstDatabaseManager)
        {
            srcDatabaseManager.CloseDb();
            dstDatabaseManager.CloseDb();

            // The destination file is deleted first, and then the source file is copied over to
            // the same path.
            __Platform.SystemFileHelper.DeleteFile(((DatabaseBackupHandlerFile)dstDatabaseManager.DatabaseBackupHandler).DbFilePath);
            __Platform.SystemFileHelper.CopyFile(((DatabaseBackupHandlerFile)srcDatabaseManager.DatabaseBackupHandler).DbFilePath,
                ((DatabaseBackupHandlerFile)dstDatabaseManager.DatabaseBackupHandler).DbFilePath);

            srcDatabaseManager.Initialize();
            dstDatabaseManager.Initialize();
        }

        /// <summary>
        /// Collects matches for the live, backup and temp base names, then keeps only those not
        /// ending in .exe or .dll. For example, "AldeLin.db" is kept and "AldeLin.EXE" is dropped.
        /// </summary>
        public static List<string> GetFilesInOldPlace()
        {
            var result = new List<string>();
            result.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, DB_NAME));
            result.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, DB_BACKUP_NAME));
            result.AddRange(MNPlatform.Inst.SystemFileHelper.GetFiles(null, DB_TEMP_NAME));
            
            var finalizedList = new List<string>();
            foreach (string file in result)
            {
                var lower = file.ToLower();
                bool dontAdd = false;

                // Exclude .exe and .dll
                foreach (var ext in DB_NAME_INVALID_EXTENSION)
                {
                    if (lower.EndsWith("." + ext.ToLower()))
                    {
                        dontAdd = true;
                        break;
                    }
                }

                if (!dontAdd)
                {
                    finalizedList.Add(file);
                }
            }
            return finalizedList;
        }
    }
}
