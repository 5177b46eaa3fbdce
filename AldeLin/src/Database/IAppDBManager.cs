/*
 * Local app database contract. It covers geocoded locations, push notification hubs, calendar
 * events with their login-config relations, and named settings. Settings are saved and loaded by
 * name through typed overloads, and some loads take a default value. Besides Dispose, it offers
 * CloseDb and RunInTransaction for grouping work.
 */
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.PushNotification;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    /// <summary>
    /// Values start at 1 explicitly, so default(DatabaseType) is 0, which names no member.
    /// </summary>
    public enum DatabaseType
    {
        Live1 = 1,
        Live2 = 2,
        Backup = 3
    }

    /// <summary>
    /// Filtering is 0, the default.
    /// </summary>
    public enum BindFieldType
    {
        Filtering,
        KeysFiltering,
        NoFiltering
    }

    public enum CardModificationType
    {
        Creation,
        Update,
        Deletion
    }

    public enum CustomerNoFiltering
    {
        Filter,
        NoFilter,
        Set
    }

    public interface IAppDBManager : IDisposable
    {
        void Initialize();

        void InsertLocation(string address, MNPosition pos);

        MNPosition LoadLocation(string address);

        void ClearGeocodedAddressesCache();

        void SaveNotificationHub(Hub hub);

        List<Hub> GetPushNotificationHubs();

        void DeleteNotificationHub(string configName);

        CalendarEvent GetCalendarEvent(string eventId);

        void InsertCalendarEvent(CalendarEvent calendarEvent);

        void UpdateCalendarEvent(CalendarEvent calendarEvent);

        List<CalendarEvent> GetCalendarEventsForPage(string pageName);

        void DeleteCalendarEvent(string eventId);

        void DeleteCalendarEvents();

        /// <summary>
        /// Looked up by config name, page name and offline card id together.
        /// </summary>
        List<CalendarEvent> GetCalendarEventsByCardId(string configName, string pageName, OfflineCardId cardId);

        void InsertCalendarRelation(EventLoginConfigRelation calendarRelation);

        void UpdateCalendarRelation(EventLoginConfigRelation calendarRelation);

        List<EventLoginConfigRelation> GetCalendarRelationsForEventId(string eventId);

        List<EventLoginConfigRelation> GetCalendarRelationsForConfig(string configName);

        /// <summary>
        /// Overload filtered by config name only.
        /// </summary>
        void DeleteCalendarRelations(string configName);

        /// <summary>
        /// Removes one relation identified by both event id and config name. The overload below
        /// takes no filter.
        /// </summary>
        void DeleteCalendarRelation(string eventID, string configName);

        void DeleteCalendarRelations();

        string LoadSetting(string name);

        void SaveSetting(string name, string value);

        void ClearSetting(string name);

        void ClearSettingStartsWith(string name);

        void SaveSetting(string name, DateTime value);

        void SaveSetting(string name, int value);

        void SaveSetting(string name, ulong value);

        void SaveSetting(string name, bool value);

        int LoadSettingInt(string name);

        int LoadSettingInt(string name, int defaultValue);

        ulong LoadSettingULong(string name);

        bool LoadSettingBool(string name);

        bool LoadSettingBool(string name, bool defaultValue);

        DateTime LoadSettingDateTime(string name);

        void CloseDb();

        /// <summary>
        /// The work is passed as a delegate, so all of it runs inside this single call.
        /// </summary>
        void RunInTransaction(Action work);
    }
}
