/*
 * Settable calendar event data: subject, location, start and end.
 */
namespace AldeLin.Calendar
{
	public interface ICalendarEventData
    {
        string Subject { get; set; }

        string Location { get; set; }

        System.DateTime Start { get; set; }

        System.DateTime End { get; set; }
    }
}
