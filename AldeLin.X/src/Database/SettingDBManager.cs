/*
 * Stores named settings as text in a two-column Setting table on a shared SQLite connection. The
 * public load and save methods only forward to a SettingDBManagerHelper, which is given this
 * instance and the database path. Through the ISettingDBManagerHelper members, the helper gets
 * date formatting and parsing plus update, insert, run and select operations on the connection.
 * Typed values such as int, ulong, bool and DateTime reach the table only as strings, since each
 * row has a single text Value.
 */
using SQLite;
using System;
using System.Linq;

namespace AldeLin.Database
{
    public class SettingDBManager : SimpleDBManagerBase, ISettingDBManagerTransaction<object>, ISettingDBManagerHelper
    {
        /// <summary>
        /// Created in the constructor with this instance, so it exists before any public method
        /// runs.
        /// </summary>
        private SettingDBManagerHelper _Helper;

        public string TableName { get { return "Setting"; } }

        public SettingDBManager(SQLiteConnection connection) : base(connection)
        {
            _Helper = new SettingDBManagerHelper(this, connection.DatabasePath);
        }

        public string[] GetCreateSQLs(string dbTypePostFix)
        {
            return new[] { "CREATE TABLE IF NOT EXISTS [Setting] ([Name] TEXT, [Value] TEXT, PRIMARY KEY ([Name]))" };
        }

        public string[] GetTableNames(string dbTypePostFix)
        {
            return new[] { "Setting" };
        }



        public string LoadSetting(string name)
        {
            return _Helper.LoadSetting(name);
        }

        public void SaveSetting(string name, string value)
        {
            _Helper.SaveSetting(name, value);
        }

        public void ClearSetting(string name)
        {
            _Helper.ClearSetting(name);
        }

        public void ClearSettingStartsWith(string name)
        {
            _Helper.ClearSettingStartsWith(name);
        }

        public void SaveSetting(string name, DateTime value)
        {
            _Helper.SaveSetting(name, value);
        }

        public void SaveSetting(string name, int value)
        {
            _Helper.SaveSetting(name, value);
        }

        public void SaveSetting(string name, ulong value)
        {
            _Helper.SaveSetting(name, value);
        }

        public void SaveSetting(string name, bool value)
        {
            _Helper.SaveSetting(name, value);
        }


        public int LoadSettingInt(string name, int defaultValue)
        {
            return _Helper.LoadSettingInt(name, defaultValue);
        }

        public int LoadSettingInt(string name)
        {
            return _Helper.LoadSettingInt(name);
        }

        public ulong LoadSettingULong(string name)
        {
            return _Helper.LoadSettingULong(name);
        }

        public bool LoadSettingBool(string name)
        {
            return _Helper.LoadSettingBool(name);
        }

        public bool LoadSettingBool(string name, bool defaultValue)
        {
            return _Helper.LoadSettingBool(name, defaultValue);
        }

        public DateTime LoadSettingDateTime(string name)
        {
            return _Helper.LoadSettingDateTime(name);
        }


        #region ISettingDBManagerHelper
        public string DateToString(DateTime date, string format)
        {
            return date.ToString(format);
        }

        /// <summary>
        /// ParseExact with a null provider uses the current culture, and the text must match the
        /// format exactly. SpecifyKind only labels the result as UTC without shifting its clock
        /// time. DateToString writes the clock time without conversion, so the stored digits
        /// round-trip unchanged.
        /// </summary>
        public DateTime StringToDate(string value, string format)
        {
            return DateTime.SpecifyKind(DateTime.ParseExact(value, format, null), DateTimeKind.Utc);
        }

        /// <summary>
        /// Updates by the Name primary key and reports whether a row matched, which lets a caller
        /// fall back to Insert when it did not.
        /// </summary>
        bool ISettingDBManagerHelper.Update(string name, string value)
        {
            var row = new SettingRow() { Name = name, Value = value };
            return _Connection.Update(row) > 0;
        }

        void ISettingDBManagerHelper.Insert(string name, string value)
        {
            var row = new SettingRow() { Name = name, Value = value };
            _Connection.Insert(row);
        }

        void ISettingDBManagerHelper.RunSql(string sql)
        {
            _Connection.CreateCommand(sql).ExecuteNonQuery();
        }

        /// <summary>
        /// The SQL must return Setting-shaped columns; only the first row's Value is used, and no
        /// row gives null.
        /// </summary>
        string ISettingDBManagerHelper.Select(string sql)
        {
            var row = _Connection.CreateCommand(sql).ExecuteQuery<SettingRow>()?.FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return row.Value;
        }

        #endregion

        public void UpdateValueColumnLength()
        {
        }


        /// <summary>
        /// This manager is only ever built on a given connection, so the base class treats it as
        /// not owning that connection, and disposing it never closes the shared connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// TableName, the create SQL and this attribute all name the same Setting table.
        /// </summary>
        [Table("Setting")]
        private class SettingRow
        {
            [PrimaryKey]
            public String Name { get; set; }
            public String Value { get; set; }
        }
    }
}
