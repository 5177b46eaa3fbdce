/*
 * Settings screen contract. Init receives the starting values and the callbacks for buttons and
 * pickers. The presenter later reads the user's choices from the getters, and while the screen is
 * open it can update the scanner mode, focus behavior, list pickers and button labels. SoundType
 * names the three sound cues.
 */
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.ViewModelController;
using System;

namespace AldeLin.Settings
{
    public enum SoundType
    {
        Success,
        Error,
        Message
    }

    public interface ISettingsView : IProgressView, IViewBase
    {
        /// <summary>
        /// Many click callbacks take an MNRect as the anchor for a context menu, and the callbacks
        /// that show connection or log options also take the list of option texts to display.
        /// </summary>
        void Init(BarcodeSettingParam barcodingInfo, 
            bool showToastMessages, 
            bool playSoundOnError, 
            bool playSoundOnSuccess,
            bool playSoundOnMessage,
            bool useYourLocation,
            bool disableVirtualKeyboard,
            int photoWidth,
            int photoHeight,
            bool closeWindowOnEnterEsc,
            bool shortcutsEnabled,
            bool isShortcutsSupported,
            ConnectionSettingParam connectionSettings,
            Action<int?, bool> barcodeModeChanged,
            Action<int> configureBarcodeModeButtonClicked,
            Action<object> resetDialogPrefButtonClicked,
            Action<object> deleteFlowFiltersButtonClicked,
            Action<MNRect> exportAppDataButtonClicked,
            Action<bool> onAutoOnlineOfflineChanged,
            Action<object> configurePrinterButtonClicked,
            Action<object> deleteCacheableImagesClicked,
            Action onShortcutChanged,
            Action<MNRect, IList<string>> ShowConnectionMonitorContext,
            bool isCacheableFilesLocationChangeSupported,
            bool cacheableFilesLocationInternal,
            Action<bool> onCacheableFilesLocationChanged,
            Action<MNRect> exportSettingsButtonClicked,
            Action<MNRect> importSettingsButtonClicked,
            bool isSettingsImportExportEnabled,
            Action<MNRect, IList<string>> showLogLevels,
            Action<object> deleteGeocodedAddressesCacheClicked,
            Action<MNRect, IList<string>> showConnectionMonitorTimeoutContext,
            Action<object> downloadCacheableImagesClicked,
            Action resetCalendarClicked,
            Action barcodeTestClicked,
            bool pinButtonVisible,
            Action pinSetupClicked);

        MNBarcodeSettings GetBarcodeSettings();

        bool ShowToastMessagesEnabled { get; }

        /// <summary>
        /// The index is nullable, matching the int? reported by barcodeModeChanged.
        /// </summary>
        void SetBarcodeScannerMode(int? index, bool nfcEnabled, bool rfidEnabled);

        void SetBarcodeModeConfigurationEnabled(int index, bool isEnabled);

        void EnableFocusBehavior(BarcodeFocusBehavior behavior, bool enabled);

        void SetFocusBehavior(BarcodeFocusBehavior behavior);

        bool PlaySoundOnError { get; }

        bool PlaySoundOnSuccess { get; }

        bool PlaySoundOnMessage { get; }

        bool DisableVirtualKeyboardEnabled { get; }

        bool UseYourLocationEnabled { get; }

        /// <summary>
        /// These return the entered picture dimensions, which Init receives as photoWidth and
        /// photoHeight in that order.
        /// </summary>
        int PictureSizeHeight { get; }

        int PictureSizeWidth { get; }

        bool CloseWindowOnEnterEscEnabled { get; }

        /// <summary>
        /// Each of these three setters fills a picker with texts and selects one by index; the
        /// matching index property reads or changes the selection later.
        /// </summary>
        void SetConnMonitoringListAndIndex(List<string> connectionMonitoringIntervalTexts, int index);

        void SetConnMonitoringTimeoutListAndIndex(List<string> connectionMonitoringTimeoutTexts, int index);

        void SetLogLevelListAndIndex(List<string> logLevelTexts, int index);



        /// <summary>
        /// ShortcutsEnabled has a setter, so the presenter can change it after Init.
        /// </summary>
        bool ShortcutsEnabled { get; set; }

        bool BGSyncEnabled { get; }

        /// <summary>
        /// BGSyncInterval and ChangeLogCleanUpInterval are raw strings, so the reader must parse
        /// and check them.
        /// </summary>
        string BGSyncInterval { get; }

        string ChangeLogCleanUpInterval { get; }

        bool NfcEnabled { get; }

        int ConnectionMonitoringIntervalIndex { get; set; }

        int ConnectionMonitoringTimeoutIndex { get; set; }

        bool IsConnectionModeAutoOnlineOfflineSet { get; }

        bool CacheableFilesLocationInternal { get; set; }

        int LogLevelIndex { get; set; } 

        bool CalendarIntegrationEnabled { get; set; }

        void EnableBarcodTestButton(bool disable);

        void SetPinSetupButtonLabel(string label);

    }
}
