/*
 * Opens one SQLite file, appsettings.sqlite, and routes settings, a geocoded-location cache,
 * push-notification hubs and calendar storage through four sub-managers that share its connection.
 * Every public data call goes through HandleLock. HandleLock takes the inherited _Lock, lazily
 * runs Initialize to open the connection and create the tables, then hands the call to the
 * matching sub-manager, so callers need no setup step first. CloseDb and Dispose release the
 * sub-managers and clear the initialized flag, so the next locked call reopens and rebuilds them.
 * RunInTransaction wraps caller work in a begin/commit on the shared connection and rolls back on
 * failure.
 */
using AldeLin.Card;
using AldeLin.PushNotification;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using AldeLin.GPSTracking;
using AldeLin.Calendar;

namespace AldeLin.Database
{
    /// <summary>
    /// The base class supplies _Connection, _Lock and OpenConnection, which this facade uses but
    /// does not declare.
    /// </summary>
    public class AppDBManager : TraceDBManagerBase, IAppDBManager, IDisposable
    {
        /// <summary>
        /// Each sub-manager is built on the shared _Connection in Initialize, and is null before
        /// that and after CloseManagers.
        /// </summary>
        private SettingDBManager _SettingDBManager;
        private LocationCacheDBManager _LocationDBManager;
        private NotificationHubDBManager _NotificationHubDBManager;
        private CalendarDBManager _CalendarDBManager;

        /// <summary>
        /// Guards Initialize so the connection is opened and the tables created once per open
        /// cycle; CloseManagers sets it back to false.
        /// </summary>
        private bool _Initialized = false;
        /// <summary>
        /// Initialize takes no lock of its own; inside this class it runs only under _Lock, through
        /// HandleLock.
        /// </summary>
        public void Initialize()
        {
            if (_Initialized)
            {
                return;
            }
            // Resolves the file name to a full path through the platform file helper; the
            // sub-managers built next need _Connection to be set.
            OpenConnection(MNPlatform.Inst.SystemFileHelper.GetFullPath("appsettings.sqlite"));
            _SettingDBManager = new SettingDBManager(_Connection);
            _LocationDBManager = new LocationCacheDBManager(_Connection);
            _NotificationHubDBManager = new NotificationHubDBManager(_Connection);
            _CalendarDBManager = new CalendarDBManager(_Connection);

            // Gathers every create statement in order: several for settings (requested with null),
            // one each for the location cache and hubs, and several for the calendar. They all run
            // in a single CreateTables call.
            List<string> dbCreate = new List<string>();
            dbCreate.AddRange(_SettingDBManager.GetCreateSQLs(null));
            dbCreate.Add(_LocationDBManager.GetCreateSQLs());
            dbCreate.Add(_NotificationHubDBManager.GetCreateSQLs());
            dbCreate.AddRange(_CalendarDBManager.GetCreateSQLs());

            DatabaseHelper dbHelper = new DatabaseHelper(_Connection);
            dbHelper.CreateTables(dbCreate.ToArray());

            // The flag is set only after table creation succeeds, so an exception above leaves it
            // false and the next locked call tries again.
            _Initialized = true;
        }
        /// <summary>
        /// Serializes every facade call on _Lock and makes it initialize itself; the action runs
        /// after Initialize, so the sub-manager fields are non-null when it runs.
        /// </summary>
        private void HandleLock(Action action)
        {
            lock (_Lock)
            {
                Initialize();
                action();
            }
        }
        /// <summary>
        /// Value-returning form of HandleLock; the result is computed inside the lock before it is
        /// returned.
        /// </summary>
        private T HandleLock<T>(Func<T> func)
        {
            lock (_Lock)
            {
                Initialize();
                return func();
            }
        }
        public void InsertLocation(string address, MNPosition pos)
        {
            HandleLock(() => _LocationDBManager.InsertLocation(address, pos));
        }

        public MNPosition LoadLocation(string address)
        {
            return HandleLock<MNPosition  >(() => _LocationDBManager.LoadLocation(address));
        }

        public void ClearGeocodedAddressesCache()
        {
            HandleLock(() => _LocationDBManager.ClearLocations());
        }

        public string LoadSetting(string name)
        {
            return HandleLock(() => _SettingDBManager.LoadSetting(name));
        }

        public void SaveSetting(string name, string value)
        {
            HandleLock(() => _SettingDBManager.SaveSetting(name, value));
        }

        public void ClearSetting(string name)
        {
            HandleLock(() => _SettingDBManager.ClearSetting(name));
        }

        public void ClearSettingStartsWith(string name)
        {
            HandleLock(() => _SettingDBManager.ClearSettingStartsWith(name));
        }

        /// <summary>
        /// The SaveSetting overloads differ only in the value type, and each passes through to the
        /// sub-manager overload for that type.
        /// </summary>
        public void SaveSetting(string name, DateTime value)
        {
            HandleLock(() => _SettingDBManager.SaveSetting(name, value));
        }

        public void SaveSetting(string name, int value)
        {
            HandleLock(() => _SettingDBManager.SaveSetting(name, value));
        }

        public void SaveSetting(string name, UInt64 value)
        {
            HandleLock(() => _SettingDBManager.SaveSetting(name, value));
        }

        public void SaveSetting(string name, bool value)
        {
            HandleLock(() => _SettingDBManager.SaveSetting(name, value));
        }

        public int LoadSettingInt(string name)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingInt(name));
        }

        /// <summary>
        /// Passes the fallback value through to the sub-manager, which decides when to use it.
        /// </summary>
        public int LoadSettingInt(string name, int defaultValue)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingInt(name, defaultValue));
        }

        public UInt64 LoadSettingULong(string name)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingULong(name));
        }

        public bool LoadSettingBool(string name)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingBool(name));
        }

        public bool LoadSettingBool(string name, bool defaultValue)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingBool(name, defaultValue));
        }

        public DateTime LoadSettingDateTime(string name)
        {
            return HandleLock(() => _SettingDBManager.LoadSettingDateTime(name));
        }

        public void SaveNotificationHub(Hub hub)
        {
            HandleLock(() => _NotificationHubDBManager.SaveHub(hub));
        }

        public List<Hub> GetPushNotificationHubs()
        {
            return HandleLock(() => _NotificationHubDBManager.GetPushNotificationHubs());
        }

        public void DeleteNotificationHub(string configName)
        {
            HandleLock(() => _NotificationHubDBManager.DeleteHub(configName));
        }

        public CalendarEvent GetCalendarEvent(string eventId)
        {
            return HandleLock(() => _CalendarDBManager.GetEvent(eventId));
        }

        public void InsertCalendarEvent(CalendarEvent calendarEvent)
        {
            HandleLock(() => _CalendarDBManager.InsertEvent(calendarEvent));
        }

        public void UpdateCalendarEvent(CalendarEvent calendarEvent)
        {
            HandleLock(() => _CalendarDBManager.UpdateEvent(calendarEvent));
        }

        public List<CalendarEvent> GetCalendarEventsForPage(string pageName)
        {
            return HandleLock(() => _CalendarDBManager.GetEventsForPage(pageName));
        }

        public List<CalendarEvent> GetCalendarEventsByCardId(string configName, string pageName, OfflineCardId cardId)
        {
            return HandleLock(() => _CalendarDBManager.GetEventsForCardId(configName, pageName, cardId));
        }

        public void DeleteCalendarEvent(string eventId)
        {
            HandleLock(() => _CalendarDBManager.DeleteEvent(eventId));
        }

        public void DeleteCalendarEvents()
        {
            HandleLock(() => _CalendarDBManager.DeleteEvents());
        }

        public void InsertCalendarRelation(EventLoginConfigRelation calendarRelation)
        {
            HandleLock(() => _CalendarDBManager.InsertRelation(calendarRelation));
        }

        public List<EventLoginConfigRelation> GetCalendarRelationsForEventId(string eventId)
        {
            return HandleLock(() => _CalendarDBManager.GetRelationsForEventId(eventId));
        }

        public List<EventLoginConfigRelation> GetCalendarRelationsForConfig(string configName)
        {
            return HandleLock(() => _CalendarDBManager.GetRelationsForConfig(configName));
        }

        public void UpdateCalendarRelation(EventLoginConfigRelation calendarRelation)
        {
            HandleLock(() => _CalendarDBManager.UpdateRelation(calendarRelation));
        }

        public void DeleteCalendarRelations(string configName)
        {
            HandleLock(() => _CalendarDBManager.DeleteRelations(configName));
        }

        public void DeleteCalendarRelation(string eventID, string configName)
        {
            HandleLock(() => _CalendarDBManager.DeleteRelation(eventID, configName));
        }

        public void DeleteCalendarRelations()
        {
            HandleLock(() => _CalendarDBManager.DeleteRelations());
        }

        /// <summary>
        /// Neither takes _Lock nor calls Initialize, so _Connection must already be open, for
        /// example after any earlier facade call.
        /// </summary>
        public void RunInTransaction(Action work)
        {
            _Connection.BeginTransaction();
            try
            {
                work.Invoke();
                _Connection.Commit();
            }
            catch (Exception)
            {
                // Checks IsInTransaction before rolling back because the failure may already have
                // ended the transaction. A rollback error is swallowed so that the rethrow below
                // carries the original exception.
                if (_Connection.IsInTransaction)
                {
                    try
                    {
                        _Connection.Rollback();
                    }
                    catch (Exception)
                    {
                    }
                }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Disposes and nulls each sub-manager still present and returns true if it disposed any;
        /// on a fresh or already-closed instance it returns false. Neither caller uses the result.
        /// </summary>
        private bool CloseManagers()
        {
            bool result = false;
            if (_SettingDBManager != null)
            {
                _SettingDBManager.Dispose();
                _SettingDBManager = null;
                result = true;
            }
            if (_LocationDBManager != null)
            {
                _LocationDBManager.Dispose();
                _LocationDBManager = null;
                result = true;
            }
            if (_NotificationHubDBManager != null)
            {
                _NotificationHubDBManager.Dispose();
                _NotificationHubDBManager = null;
                result = true;
            }
            if (_CalendarDBManager != null)
            {
                _CalendarDBManager.Dispose();
                _CalendarDBManager = null;
                result = true;
            }
            // Resetting the flag makes the next HandleLock call reopen the connection and rebuild
            // the sub-managers.
            _Initialized = false;
            return result;
        }
        /// <summary>
        /// Closes under _Lock so no facade call is in progress meanwhile; the instance stays
        /// usable, because later calls reinitialize it.
        /// </summary>
        public void CloseDb()
        {
            lock (_Lock)
            {
                CloseManagers();
            }
        }
        /// <summary>
        /// Releases the sub-managers before the base class's Dispose runs on the connection they
        /// were built on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CloseManagers();
            base.Dispose(disposing);
        }
    }
}
