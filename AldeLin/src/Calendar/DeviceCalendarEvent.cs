/*
 * Holds one device calendar event. UpdateData copies start, end, location and subject from a
 * stored CalendarEvent and takes the all-day flag from its argument, leaving Id and Url unchanged.
 */
using System;

namespace AldeLin.Calendar
{
    public class DeviceCalendarEvent : ICalendarEventData
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Url { get; set; }
        public bool IsAllDay { get; set; }

        public void UpdateData(CalendarEvent dbEvent, bool isAllDay)
        {
            Start = dbEvent.Start;
            End = dbEvent.End;
            Location = dbEvent.Location;
            Subject = dbEvent.Subject;
            IsAllDay = isAllDay;
        }
    }
}
