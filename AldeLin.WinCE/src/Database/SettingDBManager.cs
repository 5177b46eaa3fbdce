/*
 * Opens, or creates on first use, the appsettings.sdf database and wraps it in a settings manager
 * whose table setup runs at once. Create is the only public way to build one. It creates the file
 * when it is missing, opens a connection, hands ownership of it to the manager and runs the table
 * creation SQL. RunInTransaction exposes the open transaction through the Transaction property
 * while the work runs. CloseDb closes the owned connection. The geocoding, hub and calendar
 * members return fixed empty results.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.PushNotification;
using AldeLin.Utils;

namespace AldeLin.Database
{
    /// <summary>
    /// Settings manager for the device-wide appsettings.sdf file, not tied to an instance id or a
    /// type postfix. It is the app database of this platform, which has no geocoding, push
    /// notification hubs or calendar: those parts store nothing and find nothing.
    /// </summary>
    class SettingDBManager : SettingDBManagerBaseMS, IAppDBManager
    {
        /// <summary>
        /// The instance id and type postfix are passed as null to the base class. Only the file
        /// type tells this database apart.
        /// </summary>
        protected SettingDBManager(SQLConnection connection, bool connectionOwned, DatabaseFileType dbFileType)
            : base(connection, connectionOwned, null, dbFileType, null)
        {
        }

        public static SettingDBManager Create(DatabaseFileType dbFileType)
        {
            // The connection string uses the full path, while the existence check below passes the
            // bare file name to the same helper.
            string cs = "data source=" + MNPlatform.Inst.SystemFileHelper.GetFullPath("appsettings.sdf");
            // A new empty database file is created only when none exists, so saved settings
            // survive restarts.
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists("appsettings.sdf"))
            {
                SqlCeEngine engine = new SqlCeEngine(cs);
                engine.CreateDatabase();
            }
            SQLConnection conn = new SQLConnection(new SqlCeConnection(cs));
            // Opened before the manager is built, because the table setup below runs commands on
            // this connection.
            conn.Open();
            Trace.LogInfo("setting");
            // connectionOwned is true, so this manager is responsible for the connection that
            // CloseDb closes.
            SettingDBManager dbManager = new SettingDBManager(conn, true, dbFileType);
            // Runs on every Create, for a new file and an existing one alike, with the create
            // statements for this manager's table name.
            new DatabaseHelper(conn).CreateTables(dbManager.TableName, dbManager.GetCreateSQLs(null));
            return dbManager;
        }

        /// <summary>
        /// The file and its table are made ready in Create.
        /// </summary>
        public void Initialize()
        {
        }

        public void CloseDb()
        {
            // Closes the shared connection. Any later setting call on this manager then has no
            // open connection.
            _Connection.Close();
        }

        /// <summary>
        /// The work runs in one transaction of this manager's connection; it is rolled back when
        /// the work throws.
        /// </summary>
        public void RunInTransaction(Action work)
        {
            // The transaction object is disposed by the using block after a commit or a rollback.
            using (ISQLTransaction transaction = _Connection.BeginTransaction())
            {
                // Exposed through the inherited Transaction property for as long as the work runs.
                Transaction = transaction;
                try
                {
                    work();
                    // Commit is inside the try block, so a failing commit is also rolled back
                    // before the error is rethrown.
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    // A bare throw rethrows the original exception with its stack intact.
                    throw;
                }
                finally
                {
                    // Cleared on success and on failure alike, so later commands are not tied to a
                    // finished transaction.
                    Transaction = null;
                }
            }
        }

        public void InsertLocation(string address, MNPosition pos) { }
        /// <summary>
        /// Loaders return null or a new empty list. Callers get no results, and the list results
        /// are never null.
        /// </summary>
        public MNPosition LoadLocation(string address) { return null; }
        public void ClearGeocodedAddressesCache() { }
        public void SaveNotificationHub(Hub hub) { }
        public List<Hub> GetPushNotificationHubs() { return new List<Hub>(); }
        public void DeleteNotificationHub(string configName) { }
        public CalendarEvent GetCalendarEvent(string eventId) { return null; }
        public void InsertCalendarEvent(CalendarEvent calendarEvent) { }
        public void UpdateCalendarEvent(CalendarEvent calendarEvent) { }
        public List<CalendarEvent> GetCalendarEventsForPage(string pageName) { return new List<CalendarEvent>(); }
        public void DeleteCalendarEvent(string eventId) { }
        public void DeleteCalendarEvents() { }
        public List<CalendarEvent> GetCalendarEventsByCardId(string configName, string pageName, OfflineCardId cardId) { return new List<CalendarEvent>(); }
        public void InsertCalendarRelation(EventLoginConfigRelation calendarRelation) { }
        public void UpdateCalendarRelation(EventLoginConfigRelation calendarRelation) { }
        public List<EventLoginConfigRelation> GetCalendarRelationsForEventId(string eventId) { return new List<EventLoginConfigRelation>(); }
        public List<EventLoginConfigRelation> GetCalendarRelationsForConfig(string configName) { return new List<EventLoginConfigRelation>(); }
        public void DeleteCalendarRelations(string configName) { }
        public void DeleteCalendarRelation(string eventID, string configName) { }
        public void DeleteCalendarRelations() { }
    }
}
