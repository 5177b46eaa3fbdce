using System;
using System.Data;

namespace AldeLin.Database
{
    /// <summary>
    /// This class is responsible for managing all
    /// INSERT, UPDATE, SELECT operations associated
    /// with the Setting table in MS SQL Server.
    /// </summary>
    public class SettingDBManagerBaseMS : OneTableDBManagerBaseMS, ISettingDBManagerTransaction<ISQLTransaction>, ISettingDBManagerHelper
    {
        //properties

        /// <summary>
        /// Gets the create SQL without actually inserting the 
        /// table name. Used for MS SQL Server.
        /// </summary>
        /// <value>The create SQL without table name.</value>
        public override string CreateSQLWithoutTableName
        {
            get
            {
                return SettingDBManagerBaseMS.CREATE_SQL;
            }
        }

        /// <summary>
        /// The table name property.
        /// It always returns the name of this table.
        /// </summary>
        /// <value>The name of the table.</value>
        public override string PureTableName
        {
            get
            {
                return "Setting";
            }
        }


        //constants

        /// <summary>
        /// The create SQL
        /// Parameter: Table Name
        /// </summary>
        public const string CREATE_SQL = "CREATE TABLE {0} (Name nvarchar(100), Value nvarchar(500), PRIMARY KEY (Name));";

        /// <summary>
        /// All load, save and clear logic lives in the helper, which calls back into this class
        /// through ISettingDBManagerHelper for the actual SQL.
        /// </summary>
        private SettingDBManagerHelper _Helper;

        /// <summary>
        /// The base class providing all calls to DB Manager.
        /// </summary>
        /// <param name="connection">The sql connection.</param>
        /// <param name="connectionOwned">Whether the connection is owned by this manager.</param>
        /// <param name="aldeLinInstanceId">The aldelin instance id.</param>
        /// <param name="dbFileType">Type of the DB file.</param>
        /// <param name="dbTypePostFix">The DB type post fix.</param>
        public SettingDBManagerBaseMS(ISQLConnection connection, bool connectionOwned, string aldeLinInstanceId,
            DatabaseFileType dbFileType, string dbTypePostFix)
            : base(connection, connectionOwned, aldeLinInstanceId, dbFileType, dbTypePostFix)
        {
            // Passing this gives the helper access to the explicit Update, Insert, RunSql and
            // Select members below.
            // The database is told apart by instance, file type and postfix.
            _Helper = new SettingDBManagerHelper(this, aldeLinInstanceId + dbFileType + dbTypePostFix);
        }

        /// <summary>
        /// Does nothing; the value column keeps the length it is created with.
        /// </summary>
        public void UpdateValueColumnLength()
        {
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

        public string DateToString(DateTime date, string format)
        {
            // Invariant culture keeps stored dates readable no matter which culture the device
            // uses.
            return date.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parsed value is marked UTC without any conversion, so values are taken to have been
        /// written as UTC; an input that does not match format throws.
        /// </summary>
        public DateTime StringToDate(string value, string format)
        {
            return DateTime.SpecifyKind(
                DateTime.ParseExact(value, format, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc
                );
        }

        #region ISettingDBManagerHelper Members

        private const string VALUE_PARAMETER = "Value"; //for prepared statements
        private const string NAME_PARAMETER = "Name"; //for prepared statements

        /// <summary>
        /// Name is the primary key, so at most one row matches.
        /// </summary>
        private const string UPDATE_SQL = "UPDATE {0} SET Value=@" + VALUE_PARAMETER + " WHERE Name=@" + NAME_PARAMETER;

        private const string INSERT_SQL =
            "INSERT INTO {0} (Name, Value) VALUES (@" + NAME_PARAMETER + ", @" + VALUE_PARAMETER + ")";

        /// <summary>
        /// Returns false when no row has this name, which lets the caller fall back to Insert for a
        /// new setting.
        /// </summary>
        bool ISettingDBManagerHelper.Update(string name, string value)
        {
            using (ISQLCommand cmd = this.GetCommand(InsertTableNameToSql(UPDATE_SQL)))
            {
                cmd.AddParameter(NAME_PARAMETER, name);
                cmd.AddParameter(VALUE_PARAMETER, value);
                int rNum = cmd.ExecuteNonQuery();
                return rNum > 0;
            }
        }

        /// <summary>
        /// Inserting a name that already exists violates the primary key and throws, so an update
        /// should be tried first.
        /// </summary>
        void ISettingDBManagerHelper.Insert(string name, string value)
        {
            using (ISQLCommand cmd = this.GetCommand(InsertTableNameToSql(INSERT_SQL)))
            {
                cmd.AddParameter(NAME_PARAMETER, name);
                cmd.AddParameter(VALUE_PARAMETER, value);
                cmd.ExecuteNonQuery();
            }
        }

        void ISettingDBManagerHelper.RunSql(string sql)
        {
            using (ISQLCommand cmd = this.GetCommand(sql))
            {
                cmd.CommandType = SQLCommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row only, or null when there are no rows; the sql
        /// is expected to select the Value column.
        /// </summary>
        string ISettingDBManagerHelper.Select(string sql)
        {
            using (ISQLCommand cmd = this.GetCommand(sql))
            {
                using (ISQLDataReader rs = cmd.ExecuteReader())
                {
                    while (rs.Read())
                    {
                        // A value stored as database NULL is returned as the string form of that
                        // value, not as null.
                        return rs[0].ToString(); //since we just SELECT Value FROM TABLE WHERE ...
                    }
                }
            }
            return null; //not found
        }

        #endregion
    }
}
