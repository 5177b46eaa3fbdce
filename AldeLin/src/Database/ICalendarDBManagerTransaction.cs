using AldeLin.Calendar;
using AldeLin.Card;
using System.Collections.Generic;

namespace AldeLin.Database
{
    /// <summary>
    /// Calendar events and their relations to login configurations, on a manager that runs its
    /// statements in a transaction of type T.
    /// </summary>
    public interface ICalendarDBManagerTransaction<T> : ITransactionDBManager<T>
    {
        string[] GetCreateSQLs();

        CalendarEvent GetEvent(string eventId);
        void InsertEvent(CalendarEvent calendarEvent);
        void UpdateEvent(CalendarEvent calendarEvent);
        List<CalendarEvent> GetEventsForPage(string pageName);
        List<CalendarEvent> GetEventsForCardId(string configName, string pageName, OfflineCardId cardId);
        void DeleteEvent(string eventId);
        void DeleteEvents();

        void InsertRelation(EventLoginConfigRelation calendarRelation);
        void UpdateRelation(EventLoginConfigRelation rel);
        List<EventLoginConfigRelation> GetRelationsForEventId(string eventId);
        List<EventLoginConfigRelation> GetRelationsForConfig(string configName);
        /// <summary>
        /// Deletes the relations of one configuration; the events stay.
        /// </summary>
        void DeleteRelations(string configName);
        void DeleteRelations();
        void DeleteRelation(string eventId, string configName);
    }
}
