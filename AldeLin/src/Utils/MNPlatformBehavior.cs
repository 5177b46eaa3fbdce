/*
 * Holds one platform's capability and behavior flags, filled through one of two constructors and
 * then read by the rest of the app; OwnFilterHelper, for example, reads PortalOwnFieldValue. The
 * shorter constructor forwards to the full one with no portal own-field value and with GPS,
 * shortcuts and cacheable-file relocation turned on. Flags that neither constructor takes as
 * arguments get fixed starting values in the full constructor. Properties with public setters can
 * be changed after construction, while private-setter ones keep their constructed values.
 * DialingEnabled is the only flag worked out anew on every read.
 */
using System;
using AldeLin.Barcode;
using AldeLin.Card;

namespace AldeLin.Utils
{
    public class MNPlatformBehavior
    {
        /// <summary>
        /// Kept as a delegate rather than a bool so DialingEnabled reflects the condition at the
        /// moment it is asked. It must not be null, because the property invokes it without a
        /// check.
        /// </summary>
        private Func<bool> _DialingEnabled;
        /// <summary>
        /// Calls the stored delegate on each access, so two reads in a row can return different
        /// values.
        /// </summary>
        public bool DialingEnabled { get { return _DialingEnabled(); } }
        public bool ShowInformationAutomatically { get; private set; }
        public bool FullMenuOnPage { get; set; }
        public bool AllListToolbarItemVisible { get; private set; }
        public bool SaveRestoreState { get; private set; }
        public bool ReopenFailedParents { get; private set; }
        public PagingType PagingType { get; set; }
        /// <summary>
        /// Stored exactly as passed in the settingNameQueryID argument; nothing else in this class
        /// uses it.
        /// </summary>
        public string SETTINGS_QUERY_ID { get; private set; }
        public BarcodeScannerMode DefaultBarcodeScannerMode { get; private set; }
        public bool MultilinesOnList { get; private set; }
        public bool CacheableImagesEnabled { get; private set; }
        public bool CanBrowseCustomFiles { get; private set; }
        public bool CanBrowseGallery { get; set; }
        public bool IsJSSupported { get; private set; }
        public bool IsBackgroundSyncEnabled { get; private set; }
        /// <summary>
        /// Null when built through the shorter constructor. On the Portal platform, OwnFilterHelper
        /// returns this as the user's value for CustomerNo fields, so a null or empty value there
        /// means no field counts as the user's own.
        /// </summary>
        public string PortalOwnFieldValue { get; private set; }
        public bool IsGPSSupported { get; private set; }
        /// <summary>
        /// Neither constructor sets screen width, height or orientation, so they stay 0, 0 and
        /// false until a caller assigns them.
        /// </summary>
        public double ScreenWidth { get; set; }
        public double ScreenHeight { get; set; }
        public bool IsLandScape { get; set; }
        public bool IsShortcutsSupported { get; private set; }
        public bool IsCacheableFilesLocationChangeSupported { get; private set; }
        public bool IsHomeGroupItemSelectable { get; private set; }
        public bool IsPushNotificationSupported { get; private set; }
        public bool IsMapViewSupported { get; private set; }
        public bool IsAPIKeyNeededForMapView { get; set; }
        public bool IsRFIDViewSupported { get; private set; }
        public bool IsQuestionnaireSupported { get; private set; }
        public bool IsLoginConfigFromQRCodeSupported { get; set; }
        public bool IsCalendarIntegrationSupported { get; set; }
        public bool IsPhone { get; set; }
        public bool IsGroupingOnCardSupported { get; set; }
        public bool IsFullScreenSupported { get; set; }
        public bool IsLongerToolbarCaptionSupported { get; set; }
        public bool IsSvgSupported { get; set; }
        public bool IsStyleAndIconsSupported { get; set; }
        public bool IsReadStateTrackingSupported { get; set; }
        public bool IsTopMenuOnPageSupported { get; set; }
        public bool IsDeviceSettingExpImpSupported { get; set; }
        public bool IsEncryptionSupported { get; set; }
        public bool CanExitFromLogin { get; set; }

        /// <summary>
        /// Convenience overload that passes null for the portal own-field value and true for GPS,
        /// shortcuts and cacheable-files location change. Every other argument keeps its position.
        /// </summary>
        public MNPlatformBehavior(Func<bool> dialingEnabled, bool showInformationAutomatically, bool fullMenuOnPage, bool allListToolbarItemVisible, bool saveRestoreState, bool reopenFailedParents, PagingType pagingType, string settingNameQueryID, BarcodeScannerMode defaultBarcodeScannerMode, bool multilinesOnList, bool cacheableImagesEnabled, bool canBrowseCustomFiles, bool isJSSupported, bool isBackgroundSyncEnabled, bool isHomeGroupItemSelectable, bool isPushNotificationSupported, bool isMapViewSupported, bool isRFIDViewSupported, bool isQuestionaireSupported, bool isLoginConfigFromQRCodeSupported, bool isCalendarIntegrationSupported, bool isPhone)
            : this(dialingEnabled, showInformationAutomatically, fullMenuOnPage, allListToolbarItemVisible, saveRestoreState, reopenFailedParents, pagingType, settingNameQueryID, defaultBarcodeScannerMode, multilinesOnList, cacheableImagesEnabled, canBrowseCustomFiles, isJSSupported, isBackgroundSyncEnabled, null, true, true, true, isHomeGroupItemSelectable, isPushNotificationSupported, isMapViewSupported, isRFIDViewSupported, isQuestionaireSupported, isLoginConfigFromQRCodeSupported, isCalendarIntegrationSupported, isPhone)
        {
        }

        /// <summary>
        /// All flags are positional bools, so this parameter order must match the chained call
        /// above exactly. A swapped pair would still compile and quietly assign the wrong flags.
        /// </summary>
        public MNPlatformBehavior(Func<bool> dialingEnabled, bool showInformationAutomatically, bool fullMenuOnPage, bool allListToolbarItemVisible, bool saveRestoreState, bool reopenFailedParents, PagingType pagingType, string settingNameQueryID, BarcodeScannerMode defaultBarcodeScannerMode, bool multilinesOnList, bool cacheableImagesEnabled, bool canBrowseCustomFiles, bool isJSSupported, bool isBackgroundSyncEnabled, string portalOwnFieldValue, bool isGPSSupported, bool isShortcutsSupported, bool isCacheableFilesLocationChangeSupported, bool isHomeGroupItemSelectable, bool isPushNotificationSupported, bool isMapViewSupported, bool isRFIDViewSupported, bool isQuestionaireSupported, bool isLoginConfigFromQRCodeSupported, bool isCalendarIntegrationSupported, bool isPhone)
        {
            _DialingEnabled = dialingEnabled;
            ShowInformationAutomatically = showInformationAutomatically;
            FullMenuOnPage = fullMenuOnPage;
            AllListToolbarItemVisible = allListToolbarItemVisible;
            SaveRestoreState = saveRestoreState;
            ReopenFailedParents = reopenFailedParents;
            PagingType = pagingType;
            SETTINGS_QUERY_ID = settingNameQueryID;
            DefaultBarcodeScannerMode = defaultBarcodeScannerMode;
            MultilinesOnList = multilinesOnList;
            CacheableImagesEnabled = cacheableImagesEnabled;
            CanBrowseCustomFiles = canBrowseCustomFiles;
            IsJSSupported = isJSSupported;
            IsBackgroundSyncEnabled = isBackgroundSyncEnabled;
            PortalOwnFieldValue = portalOwnFieldValue;
            IsGPSSupported = isGPSSupported;
            IsShortcutsSupported = isShortcutsSupported;
            IsCacheableFilesLocationChangeSupported = isCacheableFilesLocationChangeSupported;
            IsHomeGroupItemSelectable = isHomeGroupItemSelectable;
            IsPushNotificationSupported = isPushNotificationSupported;
            IsMapViewSupported = isMapViewSupported;
            IsRFIDViewSupported = isRFIDViewSupported;
            IsQuestionnaireSupported = isQuestionaireSupported;
            IsLoginConfigFromQRCodeSupported = isLoginConfigFromQRCodeSupported;
            IsCalendarIntegrationSupported = isCalendarIntegrationSupported;
            IsPhone = isPhone;
            // The flags from here on are not constructor arguments, so every instance starts with
            // these values. Their setters are public, so a platform can adjust them after
            // construction.
            IsGroupingOnCardSupported = false;
            IsAPIKeyNeededForMapView = false;
            IsFullScreenSupported = false;
            IsLongerToolbarCaptionSupported = true;
            IsSvgSupported = true;
            IsStyleAndIconsSupported = true;
            IsReadStateTrackingSupported = true;
            IsTopMenuOnPageSupported = true;
            IsDeviceSettingExpImpSupported = true;
            CanExitFromLogin = false;
            IsEncryptionSupported = true;
        }
    }
}
