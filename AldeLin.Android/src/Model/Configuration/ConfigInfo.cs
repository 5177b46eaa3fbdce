/*
 * Holds configuration values received from the server: a query id, a schema-change flag, the
 * server date and time zone, date, date-time and decimal formats, two message texts and an add-on
 * version.
 */
using System;

namespace AldeLin.Model.Configuration
{
    public class ConfigInfo
    {
        public string QueryID { get; set; }
        public bool IsDbSchemaChanged { get; set; }
        public DateTime ServerDate { get; set; }
        public string ServerTimeZone { get; set; }
        public string UPDateFormat { get; set; }
        public string UPDateTimeFormat { get; set; }
        public string UPDecimalSeparator { get; set; }
        public string UPMessagePartOtherUserHasModified { get; set; }
        public string UPMessagePartAlreadyDeleted { get; set; }
        public Version AddonVersion { get; set; }
    }
}
