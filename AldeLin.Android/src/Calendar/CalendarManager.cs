/*
 * Reads, creates, updates and deletes events in the Android calendar through the current
 * activity's ContentResolver. It maps DeviceCalendarEvent fields to provider columns in both
 * directions. Dates are converted to and from milliseconds since the Unix epoch in UTC. Permission
 * is asked through an injected action. A received calendar event string can be held in
 * RecivedCalendarEvent until HandleRecivedCalendarEvent consumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Net;
using Android.Provider;
using Java.Util;
using AldeLin.Utils;
using Plugin.CurrentActivity;

namespace AldeLin.Calendar
{
    public class CalendarManager : CalendarManagerBase
    {
        /// <summary>
        /// Called with a callback that receives true when permission was denied.
        /// </summary>
        private Action<Action<bool>> _PermissionAction;

        /// <summary>
        /// Every event written by CreateValuesForCalendar is placed in the calendar with this id.
        /// </summary>
        const int CALENDAR_ID = 1;
        /// <summary>
        /// The Unix epoch in UTC, used as the zero point for all millisecond conversions.
        /// </summary>
        private static readonly DateTime _ReferenceDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Held until HandleRecivedCalendarEvent hands it to an action, which also clears it.
        /// </summary>
        public string RecivedCalendarEvent;

        public CalendarManager(Action<Action<bool>> permissionAction)
        {
            _PermissionAction = permissionAction;
        }

        protected override string CreateEventIntoCalendar(DeviceCalendarEvent ev)
        {
            var result = CrossCurrentActivity.Current.Activity.ContentResolver.Insert(CalendarContract.Events.ContentUri, CreateValuesForCalendar(ev));
            // Insert returns the new row's URI. Its last segment is the row id, for example
            // ".../events/42" gives "42". Get, Update and Delete later use that id.
            return result.LastPathSegment;
        }

        protected override void AskPermissionReal(Action<bool> finished)
        {
            // Inverts the flag, so finished receives true when permission was granted.
            _PermissionAction((denied) => finished(!denied));
        }

        protected override DeviceCalendarEvent GetEventFromCalendar(string id)
        {
            // Null when no row with that id has a non-empty description.
            return GetEvents(id).FirstOrDefault();
        }

        protected override IEnumerable<DeviceCalendarEvent> GetAllEventsFromCalendar()
        {
            return GetEvents(null);
        }

        private IEnumerable<DeviceCalendarEvent> GetEvents(string id)
        {
            var eventList = new List<DeviceCalendarEvent>();
            string selection = null;
            string[] selectionArgs = null;
            // A null or empty id selects all rows. Otherwise the id is bound to the "?"
            // placeholder.
            if (!string.IsNullOrEmpty(id))
            {
                selection = "_id = ?";
                selectionArgs = new[] { id };
            }
            var columns = new[] { CalendarContract.Events.InterfaceConsts.Id,
                                  CalendarContract.Events.InterfaceConsts.Title,
                                  CalendarContract.Events.InterfaceConsts.Description,
                                  CalendarContract.Events.InterfaceConsts.Dtstart,
                                  CalendarContract.Events.InterfaceConsts.Dtend,
                                  CalendarContract.Events.InterfaceConsts.EventLocation,
                                  CalendarContract.Events.InterfaceConsts.CustomAppUri,
                                  CalendarContract.Events.InterfaceConsts.CalendarId,
                                  CalendarContract.Events.InterfaceConsts.AllDay
                                };

            Android.Database.ICursor cursor = null;
            try
            {

                cursor = CrossCurrentActivity.Current.Activity.ContentResolver.Query(Android.Net.Uri.Parse("content://com.android.calendar/events"), columns, selection, selectionArgs, null);

                // columns
                // 0: _id, 1: title, 2: description, 3: dtstart, 4: dtend, 5: eventlocation, 6: customappuri, 7: calendar_id, 8: allDay
                cursor.MoveToFirst();
                // The loop runs cursor.Count times and advances once per pass, whether or not the
                // row is kept.
                for (int i = 0; i < cursor.Count; i++)
                {
                    // Rows with a null or empty description are skipped. Events written by
                    // CreateValuesForCalendar always have one.
                    if (!string.IsNullOrEmpty(cursor.GetString(2)))
                    {
                        int calendarId = cursor.GetInt(7);

                        eventList.Add(new DeviceCalendarEvent
                        {
                            Id = cursor.GetString(0),
                            Subject = cursor.GetString(1),
                            // android stores time as milliseconds, so we convert it to "normal" ms
                            Start = ConvertCalendarDateStringToDateTime(cursor.GetString(3)),
                            End = ConvertCalendarDateStringToDateTime(cursor.GetString(4)),
                            Location = cursor.GetString(5),
                            Url = cursor.GetString(6),
                            IsAllDay = cursor.GetInt(8) > 0,
                        });
                    }
                    cursor.MoveToNext();
                }
            }
            finally
            {
                // Closes the cursor even when reading a row throws.
                cursor?.Close();
            }

            return eventList;
        }


        protected override void UpdateEventInCalendar(DeviceCalendarEvent ev)
        {
            var cr = CrossCurrentActivity.Current.Activity.ContentResolver;
            UpdateEventInCalendar(cr, ev);
        }

        private void UpdateEventInCalendar(ContentResolver cr, DeviceCalendarEvent ev)
        {
            // Builds the row URI from the numeric id, for example id "42" gives ".../events/42".
            // Update writes every column from CreateValuesForCalendar.
            var deleteUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, long.Parse(ev.Id));
            cr.Update(deleteUri, CreateValuesForCalendar(ev), null, null);
        }

        protected override void DeleteEventFromCalendar(string id)
        {
            var cr = CrossCurrentActivity.Current.Activity.ContentResolver;
            // Deletes the single row that the id points to.
            var deleteUri = ContentUris.WithAppendedId(CalendarContract.Events.ContentUri, int.Parse(id));
            cr.Delete(deleteUri, null, null);
        }

        private ContentValues CreateValuesForCalendar(DeviceCalendarEvent ev)
        {
            var eventValues = new ContentValues();
            eventValues.Put(CalendarContract.Events.InterfaceConsts.Dtstart, GetDateAsAndroidMS(ev.Start));
            eventValues.Put(CalendarContract.Events.InterfaceConsts.Dtend, GetDateAsAndroidMS(ev.End));
            eventValues.Put(CalendarContract.Events.InterfaceConsts.Title, ev.Subject);
            // Stored as an HTML link, for example Url "x" and Subject "Visit" give "<a
            // href=x>Visit</a>".
            eventValues.Put(CalendarContract.Events.InterfaceConsts.Description, $"<a href={ev.Url}>{ev.Subject}</a>");
            eventValues.Put(CalendarContract.Events.InterfaceConsts.CalendarId, CALENDAR_ID);

            var tz = Java.Util.TimeZone.Default;
            // The event time zone is the device's default zone id.
            eventValues.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, tz.ID);

            eventValues.Put(CalendarContract.Events.InterfaceConsts.CustomAppPackage, CrossCurrentActivity.Current.Activity.PackageName);
            eventValues.Put(CalendarContract.Events.InterfaceConsts.CustomAppUri, ev.Url);
            eventValues.Put(CalendarContract.Events.InterfaceConsts.HasAlarm, 1);
            eventValues.Put(CalendarContract.Events.InterfaceConsts.EventLocation, ev.Location);
            // The AllDay column is written from the bool. GetEvents reads it back as true when the
            // stored value is greater than zero.
            eventValues.Put(CalendarContract.Events.InterfaceConsts.AllDay, ev.IsAllDay);

            return eventValues;
        }

        /// <summary>
        /// Converts to UTC first, so a local time and its UTC equivalent give the same value. For
        /// example, 1970-01-01 00:00:01 UTC gives 1000. Fractions of a millisecond are dropped by
        /// the cast.
        /// </summary>
        private static long GetDateAsAndroidMS(DateTime date)
            => (long)(date.ToUniversalTime() - _ReferenceDate).TotalMilliseconds;

        /// <summary>
        /// The provider's time column (milliseconds since the Unix epoch, as text) as a UTC date.
        /// </summary>
        private static DateTime ConvertCalendarDateStringToDateTime(string androidMS)
            => _ReferenceDate.AddMilliseconds(long.Parse(androidMS));

        /// <summary>
        /// Does nothing when no event is held. Otherwise the action runs once, and the value is
        /// cleared even if the action throws, so the same event is not handled twice.
        /// </summary>
        public void HandleRecivedCalendarEvent(Action<string> action)
        {
            if (RecivedCalendarEvent != null)
            {
                try
                {
                    action(RecivedCalendarEvent);
                }
                finally
                {
                    RecivedCalendarEvent = null;
                }
            }
        }
    }
}
