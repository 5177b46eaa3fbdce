/*
 * Keeps one push notification hub record per login configuration in a NotificationHubs table on a
 * shared SQLite connection. On save, a hub's category list is flattened into a single text column
 * joined by a separator. On load, that column is split back into a list.
 */
using AldeLin.PushNotification;
using AldeLin.Utils;
using SQLite;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    /// <summary>
    /// Stores the Azure Push Notification hubs. 
    /// </summary>
    public class NotificationHubDBManager : SimpleDBManagerBase, INotificationHubDBManagerTransaction<object>
    {
        /// <summary>
        /// Joins and splits the Categories column; for example, categories a and b are stored as
        /// a#%&amp;b. A category containing this sequence would come back as several categories.
        /// </summary>
        private const string CATEGORIES_SEPARATOR = "#%&";

        public NotificationHubDBManager(SQLiteConnection connection) : base(connection)
        {
        }

        public string GetCreateSQLs() {
            return "CREATE TABLE IF NOT EXISTS [NotificationHubs] ([LoginConfigName] TEXT, [Name] TEXT, [ConnectionString] TEXT,[Categories] TEXT, PRIMARY KEY (LoginConfigName))";
        }


        /// <summary>
        /// Reads every hub row; both a null query result and an empty table give an empty list.
        /// </summary>
        public List<Hub> GetPushNotificationHubs()
        {
            var dbRow = _Connection.CreateCommand(GetHubSelectSql()).ExecuteQuery<NotificationHubRow>();
            var hubs = new List<Hub>();
            if (dbRow == null)
            {
                return hubs;
            }

            foreach (var row in dbRow)
            {
                hubs.Add(new Hub(){ LoginConfigName = row.LoginConfigName, ConnectionString = row.ConnectionString, Name = row.Name, Categories = new List<string>(StringHelper.Split(row.Categories, CATEGORIES_SEPARATOR, true))});
            }

            return hubs;
        }


        /// <summary>
        /// Update matches on LoginConfigName, the primary key, so saving a hub for a configuration
        /// that already has one replaces all its columns.
        /// </summary>
        public void SaveHub(Hub hub)
        {
            var row = new NotificationHubRow() {ConnectionString = hub.ConnectionString, LoginConfigName = hub.LoginConfigName, Name = hub.Name, Categories = string.Join(CATEGORIES_SEPARATOR, hub.Categories)};

            // If the row already exists, update it, otherwise insert a new one
            if (_Connection.Update(row) == 0)
            {
                _Connection.Insert(row);
            }
        }


        /// <summary>
        /// Deletes by login configuration name through a ? parameter; an unknown name deletes
        /// nothing.
        /// </summary>
        public void DeleteHub(string configName)
        {
            _Connection.CreateCommand(GetDeleteSql(), configName).ExecuteNonQuery();
        }
        


        #region SQL
        private string GetHubSelectSql()
        {
            return string.Format("SELECT * FROM {0} ", "NotificationHubs");
        }

        private string GetDeleteSql()
        {
            return string.Format("DELETE FROM {0} WHERE LoginConfigName=?", "NotificationHubs");
        }

        #endregion

        #region DB entities

        [Table("NotificationHubs")]
        private class NotificationHubRow
        {
            [PrimaryKey]
            public String LoginConfigName { get; set; }
            public String Name { get; set; }
            public String ConnectionString { get; set; }
            public String Categories { get; set; }
        }
        #endregion
    }
}
