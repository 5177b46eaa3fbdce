using System;
namespace AldeLin
{
    /// <summary>
    /// Maps an add-on version to the server features it supports. Each check is a plain "&gt;="
    /// against a threshold, so any newer add-on keeps every feature of older ones.
    /// </summary>
    public class AddonVersionHelper
    {
        private static readonly Version VERSION_4_6 = new Version("4.6");
        private static readonly Version VERSION_4_7 = new Version("4.7");
        private static readonly Version VERSION_4_8 = new Version("4.8");
        private static readonly Version VERSION_4_9_0_10 = new Version("4.9.0.10");
        private static readonly Version VERSION_6_0 = new Version("6.0");
        private static readonly Version VERSION_7_0 = new Version("7.0");
        private static readonly Version VERSION_9_0 = new Version("9.0");
        private static readonly Version VERSION_10_0 = new Version("10.0");

        private Version _Version;
        /// <summary>
        /// Guards the version so it can be replaced while other threads read it; every instance
        /// check reads through the locked property.
        /// </summary>
        private object _Lock = new object();

        /// <summary>
        /// A null version makes every instance check false, because Version compared with null by
        /// &gt;= yields false.
        /// </summary>
        public AddonVersionHelper(Version version)
        {
            _Version = version;
        }

        public Version Version
        {
            get { lock (_Lock) { return _Version; } }
            set { lock (_Lock) { _Version = value; } }
        }

        /// <summary>
        /// Check if post parameter 'RegexResultIndexNODefaultValue' exists.
        /// </summary>
        public bool HasRegexResultIndexNODefaultValue => Version >= VERSION_4_7;

        /// <summary>
        /// Check if post parameter 'RegexCategory' and result element 'RegexCategoryResult' exists.
        /// </summary>
        public bool HasRegexCategory => Version >= VERSION_4_7;

        /// <summary>
        /// Check if ClientConfig version (status 4).
        /// Used for offline version from DLL building.
        /// </summary>
        public bool IsInitConfig4 => Version >= VERSION_4_8;
        /// <summary>
        /// Real flow filter values are downloaded from 4.6 on.
        /// </summary>
        public bool IsRealFlowFilterValueDownloaded => Version >= VERSION_4_6;

        /// <summary>
        /// Check if the connection check value is set by addon.
        /// </summary>
        public bool IsConnectionCheckTimeoutSetByAddon => IsConnectionCheckTimeoutSetByAddonWithParam(Version);

        /// <summary>
        /// Check if the connection check value is set by addon.
        /// </summary>
        public static bool IsConnectionCheckTimeoutSetByAddonWithParam(Version addonVersion) => addonVersion >= VERSION_7_0;

        /// <summary>
        /// Check if addon can export server file setting. Import in the future.
        /// </summary>
        public bool IsServerFileSettingImportExportEnabled => Version >= VERSION_6_0;

        /// <summary>
        /// Check if addon is capable to receive the DownloadTypeEntries param of CreateServerActionCollection.
        /// </summary>
        public bool IsUploadingRefreshChangeLogSupported => Version >= VERSION_6_0;

        /// <summary>
        /// Check if addon is capable to downloading the mapkey nav setup.
        /// </summary>
        public bool IsMapKeyDownloadable => Version >= VERSION_6_0;

        /// <summary>
        /// Check if the new "modification option prefix" ('- MN: ') as part of the filterX.ModificationLine is
        /// set and supported.
        /// </summary>
        public bool IsMNPrefixInModificationLine => Version >= VERSION_4_9_0_10;

        /// <summary>
        /// Check if the addon supports the additional codefield for the grouping feature.
        /// </summary>
        public static bool IsGroupingOnCardSupported(Version addonVersion) => addonVersion >= VERSION_9_0;

        /// <summary>
        /// Check if the new colors (e.g. device specific colors) are available.
        /// </summary>
        public static bool IsNewColorsAvailable(Version addonVersion) => addonVersion >= VERSION_9_0;

        /// <summary>
        /// Check if the addon has RepRecords with the pipe separator.
        /// </summary>
        public bool IsPipeSeparatorInRegexResult => Version >= VERSION_9_0;

        /// <summary>
        /// Check if the addon supports the additional codefields for various features.
        /// </summary>
        public static bool IsAdditionalCodeFieldsSupported(Version addonVersion) => addonVersion >= VERSION_9_0;

        /// <summary>
        /// Check if svg optimization is supported so that images should not be converted to png.
        /// </summary>
        public static bool IsSvgSupported(Version addonVersion) => addonVersion >= VERSION_10_0;

        /// <summary>
        /// Check if url order is needed.
        /// </summary>
        public static bool IsUrlOrderByNeeded(Version addonVersion) => addonVersion >= new Version("10.0.0.52");
    }
}
