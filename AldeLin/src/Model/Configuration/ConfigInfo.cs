/*
 * Holds session metadata: date and number formats, message fragments, the addon version, locale
 * and skin, and OData company and metadata identifiers.
 */
using System;
using AldeLin.Model.AldeLinConfiguration;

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

        /// <summary>
        /// Config.IsLoginOptimized compares this with 4.7, so leaving it null makes that flag
        /// false.
        /// </summary>
        public Version AddonVersion { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays distinct from zero.
        /// </summary>
        public int? SavedFiltersVersion { get; set; }

        public string LocaleId { get; set; }
        public int? SkinId { get; set; }

        public string CompanyIdOData { get; set; }
        public string MetadataHashOData { get; set; }
    }
}
