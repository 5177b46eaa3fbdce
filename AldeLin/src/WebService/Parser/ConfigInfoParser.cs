/*
 * Reads the ConfigInfo element of the init-config response into a ConfigInfo object. It covers
 * server time and time zone, the user's date and number formats and message texts, the add-on
 * version, the schema-change flag, the saved-filter version, locale, skin, company id and metadata
 * hash. Every value comes from a child element in the fixed AldeLinInitConfig namespace through
 * explicit XElement casts, so an absent element becomes null. A few values get defaults or
 * conversions first, and any exception is wrapped in InvalidSOAPException.
 */
using System;
using System.Xml.Linq;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ConfigInfoParser
    {
        const string TAG_QUERYID = "ActQueryID";
        const string TAG_SERVER_DATE_TIME = "ServerDateTime";
        const string TAG_SERVER_TIME_ZONE = "ServerTimeZoneTZ";
        const string TAG_USER_PERS_DATE_FORMAT = "UpDateFormat";
        const string TAG_USER_PERS_DATE_TIME_FORMAT = "UpDateTimeFormat";
        const string TAG_USER_PERS_DECIMAL_SEPARATOR = "UpDecimalSeparator";
        const string TAG_USER_PERS_MESSAGE_PART_ALREADY_DELETED = "UpMessagePartDoesNotExists";
        const string TAG_USER_PERS_MESSAGE_PART_OTHER_USER_HAS_MODIFIED = "UpMessagePartOtherUser";
        const string TAG_ADDON_VERSION = "AddOnVersion";
        const string TAG_DB_SCHEMA_CHANGED = "DBSchemaChanged";
        const string TAG_SAVED_FILTERS_VER = "SavedFiltersVer";
        const string TAG_LOCALE_ID = "LocaleID";
        const string TAG_ACT_SKIN_ID = "ActSkinID";
        const string TAG_COMPANY_ID = "CompanyID";
        const string TAG_METADATA_HASH = "MetadataHash";
        /// <summary>
        /// Matches INITCONFIG_NAMESPACE in ConfigParser; child elements in any other namespace are
        /// not found.
        /// </summary>
        const string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        public static ConfigInfo Parse(XElement soap)
        {
            try
            {
                string queryId = null;
                var serverDateTime = new DateTime?();
                string serverTimeZone = null;
                var messagePartAlreadyDeleted = (string)soap.Element(XName.Get(TAG_USER_PERS_MESSAGE_PART_ALREADY_DELETED, NAMESPACE));
                var messagePartOtherUserHasModified = (string)soap.Element(XName.Get(TAG_USER_PERS_MESSAGE_PART_OTHER_USER_HAS_MODIFIED, NAMESPACE));
                var savedFiltersVersion = (int?)soap.Element(XName.Get(TAG_SAVED_FILTERS_VER, NAMESPACE));
                queryId = (string)soap.Element(XName.Get(TAG_QUERYID, NAMESPACE));

                // An absent ServerDateTime leaves this null, and serverDateTime.Value below then
                // throws, so the element is effectively required.
                serverDateTime = (DateTime?)soap.Element(XName.Get(TAG_SERVER_DATE_TIME, NAMESPACE));
                serverTimeZone = (string)soap.Element(XName.Get(TAG_SERVER_TIME_ZONE, NAMESPACE));
                var upDateFormat = (string)soap.Element(XName.Get(TAG_USER_PERS_DATE_FORMAT, NAMESPACE));
                // Example for the replacement below: "HH:mm:ss.SSS" becomes "HH:mm:ss.fff"; every
                // capital S anywhere in the format is replaced.
                var upDateTimeFormat = (string)soap.Element(XName.Get(TAG_USER_PERS_DATE_TIME_FORMAT, NAMESPACE));
                var upDecimalSeparator = (string)soap.Element(XName.Get(TAG_USER_PERS_DECIMAL_SEPARATOR, NAMESPACE));

                //server uses 'S' for fractions of a second, replace with the .NET 'f' specifier
                if (!string.IsNullOrEmpty(upDateTimeFormat))
                    upDateTimeFormat = upDateTimeFormat.Replace("S", "f");

                //default empty addon versioning set to 0.0.0.0
                var addOnVersion = new Version("0.0.0.0");
                var addOnVersionString = (string)soap.Element(XName.Get(TAG_ADDON_VERSION, NAMESPACE));
                if (!string.IsNullOrEmpty(addOnVersionString))
                    addOnVersion = new Version(addOnVersionString);

                // A missing or empty DBSchemaChanged defaults to true, so the schema is treated as
                // changed; otherwise the text is converted with
                // BooleanFieldValue.RealValueToBoolean and its Value is taken.
                var isDbSchemaChanged = true;
                var dbSchemaChanged = (string)soap.Element(XName.Get(TAG_DB_SCHEMA_CHANGED, NAMESPACE));
                if (!string.IsNullOrEmpty(dbSchemaChanged))
                    isDbSchemaChanged = BooleanFieldValue.RealValueToBoolean(dbSchemaChanged).Value;

                var localeId = (string) soap.Element(XName.Get(TAG_LOCALE_ID, NAMESPACE));
                var actSkinId = (int?) soap.Element(XName.Get(TAG_ACT_SKIN_ID, NAMESPACE));
                var companyIdOData = (string)soap.Element(XName.Get(TAG_COMPANY_ID, NAMESPACE));
                var metadataHashOData = (string)soap.Element(XName.Get(TAG_METADATA_HASH, NAMESPACE));
                // The whole element is logged at info level before the result is built.
                Trace.LogInfo("Config Info Soap: \n {0}", soap.ToString());

                return new ConfigInfo
                {                            
                    QueryID = queryId,
                    IsDbSchemaChanged = isDbSchemaChanged,
                    ServerDate = serverDateTime.Value,
                    ServerTimeZone = serverTimeZone,
                    UPDateFormat = upDateFormat,
                    UPDateTimeFormat = upDateTimeFormat,
                    UPDecimalSeparator = upDecimalSeparator,
                    UPMessagePartAlreadyDeleted = messagePartAlreadyDeleted,
                    UPMessagePartOtherUserHasModified = messagePartOtherUserHasModified,
                    AddonVersion = addOnVersion,
                    SavedFiltersVersion = savedFiltersVersion,
                    LocaleId = localeId,
                    SkinId = actSkinId,
                    CompanyIdOData = companyIdOData,
                    MetadataHashOData = metadataHashOData
                };
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
    }
}
