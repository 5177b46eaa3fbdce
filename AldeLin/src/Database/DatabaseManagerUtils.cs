/*
 * Records which of two live databases is active by writing the DatabaseType name into a text file
 * whose path comes from the login configuration. It also defines the postfixes used to name
 * database files. Two static helpers complete it: one cuts the current time down to whole seconds
 * for change log entries, and one builds a single SystemId text filter from a key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Login;
using AldeLin.Card;
using AldeLin.Utils;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    public class DatabaseManagerUtils
    {

        public const string DB_TYPE_POSTFIX_LIVE_1 = "1";
        public const string DB_TYPE_POSTFIX_LIVE_2 = "2";
        public const string DB_TYPE_POSTFIX_BACKUP = "backup";
        public static readonly string[] DB_TYPE_POSTFIXES = new string[] { DB_TYPE_POSTFIX_LIVE_1, DB_TYPE_POSTFIX_LIVE_2, DB_TYPE_POSTFIX_BACKUP };
        public const string ACTIVE_LIVE_DB_ID_FILENAME = "ActiveLiveDb.txt";
        private string _ActiveLiveDbIdPath;

        public DatabaseManagerUtils(LoginConfiguration loginConfig)
        {
            _ActiveLiveDbIdPath = MNPlatform.Inst.CreateFileHelper(loginConfig).GetActiveLiveDbIdPath();
        }

        public DatabaseType GetActiveLiveDbType()
        {
            // When no file has been written yet, Live1 is treated as active.
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_ActiveLiveDbIdPath))
            {
                return DatabaseType.Live1;
            }
            var id = MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(_ActiveLiveDbIdPath);
            // Enum.Parse throws if the stored text does not name a DatabaseType member.
            var result = (DatabaseType)Enum.Parse(typeof(DatabaseType), id);
            return result;
        }

        public DatabaseType GetActiveLiveDbType(out DatabaseType notActiveLiveDbType)
        {
            var result = GetActiveLiveDbType();
            // Any result other than Live1 makes Live1 the inactive one.
            notActiveLiveDbType = result == DatabaseType.Live1
                ? DatabaseType.Live2
                : DatabaseType.Live1;
            return result;
        }

        public void SetActiveLiveDbType(DatabaseType dbType)
        {
            // Writes the enum name, which is the form GetActiveLiveDbType parses back.
            var dbTypeBytes = Encoding.UTF8.GetBytes(dbType.ToString());
            MNPlatform.Inst.SystemFileHelper.Write(_ActiveLiveDbIdPath, dbTypeBytes);
        }

        public static DateTime CreateChangeLogCreationTime()
        {
            var time = DateTime.Now;
            // One tick is 100 ns, so 10,000,000 ticks make one second, and subtracting the
            // remainder drops the fraction: 12:00:05.734 becomes 12:00:05.000, with Kind
            // unchanged.
            var timeWithoutMillisecond = new DateTime(time.Ticks - time.Ticks % 10000000L, time.Kind);
            return timeWithoutMillisecond;
        }

        private static readonly Field __SystemIdField =
            new Field {Name = "SystemId", Type = FieldType.Text};

        public static IList<FilterCriteria> CreateSystemIdFilters(String key)
        {
            // Only the unique id taken from the key is matched, as text, against the SystemId
            // field.
            var uid = NAVKeyHelper.GetUniqueIdFromKey(key);
            var systemIdFilter = new FilterCriteria(__SystemIdField, new TextFieldValue(uid));
            return new[] {systemIdFilter};
        }
    }
}
