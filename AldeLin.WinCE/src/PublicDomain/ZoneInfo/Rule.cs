using System;

namespace PublicDomain.ZoneInfo
{
    /// <summary>
    /// One daylight-saving rule line of the tz database ("Rule NAME FROM TO - IN ON AT SAVE
    /// LETTER"): from year From to year To, on the day of Month that the ON field gives, at At,
    /// the clocks are set Save ahead of standard time.
    /// </summary>
    public class Rule
    {
        public string Name { get; set; }
        public int From { get; set; }
        public int To { get; set; }
        public int Month { get; set; }

        /// <summary>The ON field: a day number, "lastSun", "Sun>=8" or "Sun&lt;=25".</summary>
        public string On { get; set; }

        public TimeSpan At { get; set; }

        /// <summary>'w' for wall clock time, 's' for standard time, 'u' for universal time.</summary>
        public char AtKind { get; set; }

        public TimeSpan Save { get; set; }
        public string Letters { get; set; }

        /// <summary>The local date and time of the change in the given year.</summary>
        public DateTime GetTransition(int year)
        {
            return Database.ResolveDay(year, Month, On).Add(At);
        }
    }
}
