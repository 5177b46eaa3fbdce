/*
 * Plain data holder for one time-zone entry: the zone name, its offset from GMT, a rule name, a
 * format string and the moment until which the entry applies. Each property only reads or writes
 * its backing field, with no checks.
 */
using System;

namespace PublicDomain.ZoneInfo
{
    public class ZoneRule
    {
        private string _zoneName;
        private TimeSpan _gmtOffset;
        private string _ruleName;
        private string _format;
        private DateTime _until;

        public string ZoneName
        {
            get { return _zoneName; }
            set { _zoneName = value; }
        }

        public TimeSpan GmtOffset
        {
            get { return _gmtOffset; }
            set { _gmtOffset = value; }
        }

        public string RuleName
        {
            get { return _ruleName; }
            set { _ruleName = value; }
        }

        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public DateTime Until
        {
            get { return _until; }
            set { _until = value; }
        }
    }
}
