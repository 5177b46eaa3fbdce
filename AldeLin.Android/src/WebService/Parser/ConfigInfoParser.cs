/*
 * Turns the ConfigInfo XML element of a server configuration response into a ConfigInfo object.
 * Each value is read from a child element in one fixed namespace. A few values get defaults or
 * format changes, and the element is logged before the result is built. Any failure, including a
 * missing element passed in as null, is rethrown wrapped in InvalidSOAPException.
 */
using System.Xml.Linq;
using System;
using AldeLin.WebService.Exceptions;
using AldeLin.Card.FieldValues;
using AldeLin.Utils;
using AldeLin.Model.Configuration;



namespace AldeLin.WebService.Parser
{
    public static class ConfigInfoParser
    {
        private static string TAG_QUERYID = "ActQueryID";
        private static string TAG_SERVER_DATE_TIME = "ServerDateTime";
        private static string TAG_SERVER_TIME_ZONE = "ServerTimeZoneTZ";
        private static string TAG_USER_PERS_DATE_FORMAT = "UpDateFormat";
        private static string TAG_USER_PERS_DATE_TIME_FORMAT = "UpDateTimeFormat";
        private static string TAG_USER_PERS_DECIMAL_SEPARATOR = "UpDecimalSeparator";
        private static string TAG_USER_PERS_MESSAGE_PART_ALREADY_DELETED = "UpMessagePartDoesNotExists";
        private static string TAG_USER_PERS_MESSAGE_PART_OTHER_USER_HAS_MODIFIED = "UpMessagePartOtherUser";
        private static string TAG_ADDON_VERSION = "AddOnVersion";
        private static string TAG_DB_SCHEMA_CHANGED = "DBSchemaChanged";

        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        public static ConfigInfo Parse(XElement soap)
        {
            try
            {
                string id = null;
                DateTime? date = null;
                string timeZone = null;
                string dateFormat = null;
                string dateTimeFormat = null;
                string decimalSeparator = null;
                string msgNoLongerExist = null;
                string msgOtherModified = null;

                // Casting an XElement to string or DateTime? gives null when the child is missing,
                // so absent tags leave the matching properties null instead of failing.
                id = (string)soap.Element(XName.Get(TAG_QUERYID, NAMESPACE));
                date = (DateTime?)soap.Element(XName.Get(TAG_SERVER_DATE_TIME, NAMESPACE));
                timeZone = (string)soap.Element(XName.Get(TAG_SERVER_TIME_ZONE, NAMESPACE));
                dateFormat = (string)soap.Element(XName.Get(TAG_USER_PERS_DATE_FORMAT, NAMESPACE));
                dateTimeFormat = (string)soap.Element(XName.Get(TAG_USER_PERS_DATE_TIME_FORMAT, NAMESPACE));
                decimalSeparator = (string)soap.Element(XName.Get(TAG_USER_PERS_DECIMAL_SEPARATOR, NAMESPACE));
                msgNoLongerExist = (string)soap.Element(XName.Get(TAG_USER_PERS_MESSAGE_PART_ALREADY_DELETED, NAMESPACE));
                msgOtherModified = (string)soap.Element(XName.Get(TAG_USER_PERS_MESSAGE_PART_OTHER_USER_HAS_MODIFIED, NAMESPACE));

                if (!string.IsNullOrEmpty(dateTimeFormat))
                {
                    // Turns each uppercase S into the .NET fraction-of-second specifier, so
                    // "dd.MM.yyyy HH:mm:ss.SSS" becomes "dd.MM.yyyy HH:mm:ss.fff".
                    dateTimeFormat = dateTimeFormat.Replace("S", "f");
                }

                Version addOnVersion = new Version("0.0.0.0");
                string addonVersionStr = (string)soap.Element(XName.Get(TAG_ADDON_VERSION, NAMESPACE));
                if (!string.IsNullOrEmpty(addonVersionStr))
                {
                    addOnVersion = new Version(addonVersionStr);
                }

                // The schema counts as changed unless the server sends a non-empty value for this
                // tag.
                bool isDbSchemaChanged = true;
                string dbSchemaChanged = (string)soap.Element(XName.Get(TAG_DB_SCHEMA_CHANGED, NAMESPACE));
                if (!string.IsNullOrEmpty(dbSchemaChanged))
                {
                    isDbSchemaChanged = BooleanFieldValue.RealValueToBoolean(dbSchemaChanged).Value;
                }

                Trace.LogInfo("Config Info Soap: \n {0}", soap.ToString());

                // A missing ServerDateTime element makes date.Value throw here, and an unparsable
                // one already throws at the cast; both end up wrapped below.
                return new ConfigInfo()
                {
                    QueryID = id,
                    IsDbSchemaChanged = isDbSchemaChanged,
                    ServerDate = date.Value,
                    ServerTimeZone = timeZone,
                    UPDateFormat = dateFormat,
                    UPDateTimeFormat = dateTimeFormat,
                    UPDecimalSeparator = decimalSeparator,
                    UPMessagePartAlreadyDeleted = msgNoLongerExist,
                    UPMessagePartOtherUserHasModified = msgOtherModified,
                    AddonVersion = addOnVersion
                };
            }
            catch (Exception e)
            {
                // The caught exception is passed on inside it as its cause.
                throw new InvalidSOAPException(e);
            }
        }
    }
}
