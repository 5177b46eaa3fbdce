/*
 * Keeps name/value pairs in a single table named from UserInfo, using a connection supplied by the
 * base class. Insert loads the whole table into a typed dataset, changes the rows whose names
 * already exist, adds the rest, and writes every change back in one adapter update. Get reads
 * every row into a dictionary, and DeleteAll empties the table through a helper.
 */
using System.Collections.Generic;
using AldeLin.Properties;
using AldeLin.State;
using System.Globalization;

namespace AldeLin.Database
{
    /// <summary>
    /// Creates or updates "UserInfo" stores generic user information for AldeLin
    /// </summary>
    class UserInfoDBManagerMS : OneTableDBManagerBaseMS,
        IUserInfoDBManagerTransaction<ISQLTransaction>
    {
        public override string CreateSQLWithoutTableName { get { return CREATE_SQL; } }

        public override string PureTableName { get { return "UserInfo"; } }

        #region SQL

        /// <summary>
        /// {0} is replaced by the table name. Name is the primary key, so a name appears at most
        /// once, and Get can add rows to its dictionary without hitting duplicate keys.
        /// </summary>
        const string CREATE_SQL = "CREATE TABLE {0} (Name nvarchar(100), Value nvarchar(100), PRIMARY KEY (Name));";

        #endregion

        #region IUserInfoDBManagerTransaction Members

        public UserInfoDBManagerMS(ISQLConnection connection, bool connectionOwned,
            string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
            : base(connection, connectionOwned, aldeLinInstanceId, dbFileType, dbTypePostFix)
        {
        }

        public void Insert(Dictionary<string, string> userInfos)
        {
            var data = new DSAldeLin();
            data.Locale = CultureInfo.InvariantCulture;
            data.UserInfo.TableName = TableName;

            var dataAdapter = _Connection.CreateDataAdapter(GetCommand(InsertTableNameToSql("SELECT * FROM {0}")));

            // FillSchema loads the primary key, which FindByName needs in order to look up rows by
            // name.
            dataAdapter.FillSchema(data, TableName);
            dataAdapter.Fill(data, TableName);

            using (var builder = dataAdapter.CreateCommandBuilder())
            {
                DSAldeLin.UserInfoRow info;
                foreach (var name in userInfos.Keys)
                {
                    info = data.UserInfo.FindByName(name);
                    if (info != null)
                    {
                        // Update and insert commands are built only the first time a row needs
                        // them, so a call that only adds rows never builds an update command.
                        if (dataAdapter.UpdateCommand == null)
                        {
                            dataAdapter.UpdateCommand = builder.GetUpdateCommand();
                        }
                        info.BeginEdit();
                        // A null value is stored as an empty string. For example, with stored
                        // {A:"1"} and input {A:"2", B:null}, A is changed to "2" and B is added as
                        // "".
                        info.Value = userInfos[name] ?? string.Empty;
                        info.EndEdit();
                    }
                    else
                    {
                        if (dataAdapter.InsertCommand == null)
                        {
                            dataAdapter.InsertCommand = builder.GetInsertCommand();
                        }
                        data.UserInfo.AddUserInfoRow(name, userInfos[name] ?? string.Empty);
                    }
                }
                // All edits and new rows reach the database in this single call, made while the
                // command builder is still alive.
                dataAdapter.Update(data, TableName);
            }
        }


        public Dictionary<string, string> Get()
        {
            var retVal = new Dictionary<string, string>();
            var data = new DSAldeLin();
            data.Locale = CultureInfo.InvariantCulture;
            data.UserInfo.TableName = TableName;

            var dataAdapter = _Connection.CreateDataAdapter(GetCommand(InsertTableNameToSql("SELECT * FROM {0}")));

            // Unlike Insert, there is no FillSchema here, because rows are only read, never looked
            // up or written back.
            dataAdapter.Fill(data, TableName);
            foreach (DSAldeLin.UserInfoRow info in data.UserInfo.Rows)
            {
                retVal.Add(info.Name, info.Value);
            }
            return retVal;
        }

        public void DeleteAll()
        {
            // A new helper is created on each call from this manager's connection and settings.
            new DatabaseHelperMS(_Connection, _AldeLinInstanceId, _DbFileType, _DbTypePostFix)
                            .DeleteDataFromTable(TableName);
        }

        #endregion //IUserInfoDBManagerTransaction members
    }
}
