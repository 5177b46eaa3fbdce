/*
 * Holds one calendar event as the app database stores it: the device event id, the record key,
 * page name, subject, location and start and end times. The full constructor copies each argument
 * onto its property, with wsKey becoming NAVKey. The empty constructor serves object initializers
 * and the generic new() constraint in CalendarManagerBase.
 */
using System;

namespace AldeLin.Calendar
{
    public class CalendarEvent : ICalendarEventData
    {
        public string EventId { get; set; }
        
        public string NAVKey { get; set; }
        
        public string PageName { get; set; }
        
        public string Subject { get; set; }
        
        public string Location { get; set; }
        
        public DateTime Start { get; set; }
        
        public DateTime End { get; set; }

        public CalendarEvent(
            string eventId,
            string wsKey,
            string pageName,
            string subject,
            string location,
            DateTime startDateTime,
            DateTime endDateTime
            )
        {
            EventId = eventId;
            NAVKey = wsKey;
            PageName = pageName;
            Subject = subject;
            Location = location;
            Start = startDateTime;
            End = endDateTime;
        }

        public CalendarEvent()
        {
        }
    }
}
