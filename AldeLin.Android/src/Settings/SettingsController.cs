/*
 * Drives the settings page. The constructor loads per-login and app-wide settings, keeps each
 * loaded value as an original, and hands the values and a set of callbacks to the view. Those
 * callbacks handle barcode mode selection and configuration, rebuilding the connection monitoring
 * list, flow filter deletion, printer dialogs, moving cacheable files, and exporting or importing
 * settings. OK runs OnOkThread on a background worker. It validates through CheckSettings, writes
 * only values that differ from the originals, and returns an OnOkResult that FinishOnOkClicked
 * acts on from the main thread. Barcode changes are judged against the _BarcodeSettings snapshot
 * and the _BarcodeManagerReinitNeeded flag, which the configure, OK and close paths all share.
 */
using System;
using AldeLin.Barcode;
using System.Collections.Generic;
using AldeLin.Utils.Modal;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Phone;
using AldeLin.Settings.PrinterSettings;
using AldeLin.Barcode.Devices;
using AldeLin.WebService;
using System.Linq;
using AldeLin.Model.Configuration;
using System.IO;
using AldeLin.Model;
using AldeLin.WebService.Caller;
using AldeLin.ViewModelController;
using AldeLin.Enums;
using AldeLin.Synchronization;

namespace AldeLin.Settings
{
    /// <summary>
    /// Controller for the settings page.
    /// </summary>
    public class SettingsController : ControllerBase
    {
        ISettingsView _View;
        /// <summary>
        /// Snapshot of the stored barcode settings taken at construction. OK compares the view's
        /// choices with it to decide on re-initialization, and a cancelled Deinit-style
        /// configuration rebuilds the readers from it.
        /// </summary>
        MNBarcodeSettings _BarcodeSettings;
        /// <summary>
        /// Set after a reader configuration dialog that deinitialized or disabled the reader. It
        /// forces barcode re-initialization on OK and lets OnCloseClicked recreate the readers if
        /// the manager was left uninitialized.
        /// </summary>
        bool _BarcodeManagerReinitNeeded;
        /// <summary>
        /// Supplied by the page's owner and called with an optional callback once OK decides the
        /// page must close. Destroy clears it.
        /// </summary>
        Action<Action> _CloseAction;

        /// <summary>
        /// These originals are filled at construction. SaveSettings writes a setting only when the
        /// view's value differs from the original kept here.
        /// </summary>
        bool _OriShowToastMessagesEnabled;
        bool _OriPlaySoundOnModificationEnabled;
        bool _OriUseYourLocationEnabled;
        bool _OriDisableVirtualKeyboardEnabled;
        int _OriPictureSizeWidth;
        int _OrPictureSizeHeight;
        bool _OriCloseWindowOnEnterEscEnabled;
        bool _OriBGSyncEnabled;
        int _OriBGSyncInterval;
        int _OriChangeLogCleanUpInterval;
        bool _OriShortCutEnabled;
        /// <summary>
        /// Index of the monitoring interval in the list as last laid out. It is shifted by one
        /// whenever the Never entry is added or removed, so it keeps pointing at the same interval,
        /// and SaveSettings compares the view's index with it.
        /// </summary>
        int _ConnMonitoringIntervalSelectedIndex;
        /// <summary>
        /// Auto online/offline state at load. A change from it triggers the logout question in
        /// CheckSettings and a new CurrentConnectionMode in SaveSettings.
        /// </summary>
        bool _IsConnectionModeAutoOnlineOfflineSet;
        /// <summary>
        /// True while the list starts with the Never entry at index 0, which offsets every interval
        /// index by one.
        /// </summary>
        bool _IsNeverConnMonitoringOptionVisible;
        bool _OriUseInternalStorageForCacheableFiles;

        /// <summary>
        /// Set only by FinishOnOkClicked, when OK saved a connection mode change that needs a new
        /// login. Nothing in this class resets it.
        /// </summary>
        public bool LogoutNeeded { get; private set; }

        /// <summary>
        /// Constructs the <see cref="SettingsController"/> and fills the view with the datas. Also sets the close action and the open 
        /// file dialog action.
        /// </summary>
        /// <param name="view">The view</param>
        /// <param name="closeAction">The close action</param>
        public SettingsController(ISettingsView view, Action<Action> closeAction)
            : base(view)
        {
            // The snapshot is taken before the view is filled, so anything the user changes in the
            // view can later be compared with it.
            _BarcodeSettings = ReadBarcodeSettings();
            _View = view;

            // The scan button option is available only for a device-specific reader that reports
            // its scan button as configurable.
            bool isScanButtonConfigurable = BarcodeManager.IsDeviceSpecificMode && BarcodeManager.DeviceReaderInstance.IsScanButtonConfigurable();

            // Must run before Init and SetConnectionMonitoringList, because it also stores the
            // background sync originals and the auto online/offline state those calls rely on.
            ConnectionSettingParam connectionParam = CreateConnectionSettings();

            BarcodeSettingParam barcodeParam = new BarcodeSettingParam();
            barcodeParam.Settings = BarcodeSettingsManager.Instance.Settings;
            barcodeParam.IsScanButtonConfigurable = isScanButtonConfigurable;
            barcodeParam.IsNFCBarcodingAvailable = BarcodeManager.IsNFCAvailable;
            int? selectedIndex;
            // selectedIndex stays null when no available non-NFC handler maps to the stored mode,
            // for example when scanning is Off. In that case no radio button is checked.
            barcodeParam.RadioButtonInfos = CollectBarcodeModeRadioButtonInfos(_BarcodeSettings.BarcodeScannerMode, out selectedIndex);
            barcodeParam.SelectedRadioButtonIndex = selectedIndex;
            // Each setting argument is an assignment expression, so the loaded value is both
            // passed to the view and kept as the original for SaveSettings. Per-login values come
            // from SettingsByLogin, while picture size comes from the app-wide AppSettings.
            _View.Init(barcodeParam,
                _OriShowToastMessagesEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShowToastMessages", true),
                _OriPlaySoundOnModificationEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnModification", false),
                _OriUseYourLocationEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("UseYourLocation", true),
                _OriDisableVirtualKeyboardEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false),
                _OriPictureSizeWidth = SessionManager.Instance.AppSettings.LoadSettingInt("SettingsPhotoSizeW", 480),
                _OrPictureSizeHeight = SessionManager.Instance.AppSettings.LoadSettingInt("SettingsPhotoSizeH", 640),
                _OriCloseWindowOnEnterEscEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("CloseWindowOnEnterEsc", true),
                _OriShortCutEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShortcutEnabled", true),
                MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported,
                connectionParam,
                OnBarcodeModeChanged,
                OnConfigureBarcodeModeButtonClicked,
                OnResetDialogClicked,
                OnDeleteFlowFiltersClicked,
                OnExportAppDataButtonClicked,
                OnAutoOnlineOfflineChanged,
                OnConfigurePrinterButtonClicked,
                OnDeleteCacheableImagesClicked,
                OnShortcutsChanged,
                ShowConnectionIntervalContext,
                MNPlatform.Inst.PlatformBehavior.IsCacheableFilesLocationChangeSupported,
                _OriUseInternalStorageForCacheableFiles = SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true),
                OnCacheableFilesLocationChanged,
                OnExportSettingsButtonClicked,
                OnImportSettingsButtonClicked,
                MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles
                );

            // Applies the configure-button and focus-behaviour rules to the initial selection, the
            // same rules the view triggers when the user picks another mode.
            OnBarcodeModeChanged(barcodeParam.SelectedRadioButtonIndex, _BarcodeSettings.IsNfcEnabled);
            // With init true, the interval is read from the stored setting rather than translated
            // from the view's current index.
            SetConnectionMonitoringList(_IsConnectionModeAutoOnlineOfflineSet, true);
            _CloseAction = closeAction;
        }

        /// <summary>
        /// Creates the radiobutton infos from the settings.
        /// </summary>
        /// <param name="mode">The barcode mode</param>
        /// <returns>The radio button infos</returns>
        private static IList<BarcodeModeRadioButtonInfo> CollectBarcodeModeRadioButtonInfos(BarcodeScannerMode mode, out int? selectedIndex)
        {
            selectedIndex = null;

            // Builds one entry per available non-NFC handler in handler order, so radio indexes
            // equal positions in GetAvalailableNotNfcHandlers. Other methods index that list with
            // these positions.
            List<BarcodeModeRadioButtonInfo> ret = new List<BarcodeModeRadioButtonInfo>();
            IList<BarcodeReaderHandlerBase> notNfcHandlers = BarcodeManager.GetAvalailableNotNfcHandlers();
            for (int i = 0; i < notNfcHandlers.Count; i++)
            {
                BarcodeReaderHandlerBase barcodeHandler = notNfcHandlers[i];
                BarcodeModeRadioButtonInfo info = new BarcodeModeRadioButtonInfo();
                info.IsVisible = true;
                info.IsConfigurable = barcodeHandler.IsConfigurable;
                info.Title = barcodeHandler.SettingsTitle;
                ret.Add(info);

                // If several handlers map to the stored mode, the last one wins. Only the matching
                // handler's configure button is enabled, and only when that handler is
                // configurable.
                if (mode == BarcodeHelper.GetScannerModeByReaderHandler(barcodeHandler))
                {
                    selectedIndex = i;
                    if (info.IsConfigurable)
                    {
                        info.IsConfigurationEnabled = true;
                    }
                }
            }
            return ret;
        }

        private MNBarcodeSettings ReadBarcodeSettings()
        {
            // Copies the three stored values into a new object, so replacing
            // BarcodeSettingsManager's settings later does not alter this snapshot.
            MNBarcodeSettings ret = new MNBarcodeSettings();
            ret.BarcodeScannerMode = BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode;
            ret.FocusBehavior = BarcodeSettingsManager.Instance.Settings.FocusBehavior;
            ret.IsNfcEnabled = BarcodeSettingsManager.Instance.Settings.IsNfcEnabled;
            return ret;
        }

        private ConnectionSettingParam CreateConnectionSettings()
        {
            ConnectionSettingParam param = new ConnectionSettingParam();
            param.ChangeLogCleanUpInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("ChangeLogCleanUpInterval", 10);
            // The general client type decides how much the user may change. OnByAutoOnlineOffline
            // shows sync as on with an enabled interval. ByClient reads the on state from the
            // per-login BGSyncEnabled setting and is the only case that sets
            // BackgroundSyncEnabled. On forces sync with the general interval. Off forces sync off
            // with interval 0.
            switch (SessionManager.Instance.GeneralSetting.BackgroundSyncClientType)
            {
                case BackgroundSyncClientType.OnByAutoOnlineOffline:
                    param.BackgroundSyncEnabled = false;
                    param.BackgroundSyncOn = true;
                    param.BackgroundSyncIntervalEnabled = true;
                    param.BackgroundSyncInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
                    break;
                case BackgroundSyncClientType.ByClient:
                    param.BackgroundSyncEnabled = true;
                    param.BackgroundSyncIntervalEnabled = true;
                    param.BackgroundSyncOn = SessionManager.Instance.SettingsByLogin.LoadSettingBool("BGSyncEnabled", false);
                    param.BackgroundSyncInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
                    break;
                case BackgroundSyncClientType.On:
                    param.BackgroundSyncEnabled = false;
                    param.BackgroundSyncIntervalEnabled = false;
                    param.BackgroundSyncOn = true;
                    param.BackgroundSyncInterval = SessionManager.Instance.GeneralSetting.BackgroundSyncronizationInterval;
                    break;
                case BackgroundSyncClientType.Off:
                    param.BackgroundSyncEnabled = false;
                    param.BackgroundSyncIntervalEnabled = false;
                    param.BackgroundSyncOn = false;
                    param.BackgroundSyncInterval = 0;
                    break;
            }

            // The switch shows the live auto online/offline state, but its Enabled flag follows
            // whether the general setting lets the client set the connection mode.
            param.AutoOnlineOfflineOn = ConnectionStateManager.Inst.IsAutoOnlineOfflineMode;
            param.AutoOnlineOfflineEnabled = SessionManager.Instance.GeneralSetting.IsConnectionModeSetByClient;
            param.ConnectionStateEnabled = SessionManager.Instance.GeneralSetting.IsConnectionStateMonitoringSetByClient;

            // Originals are taken from the resulting parameters. In the forced On and Off cases,
            // SaveSettings therefore sees no change unless the view alters these values.
            _OriBGSyncEnabled = param.BackgroundSyncOn;
            _OriBGSyncInterval = param.BackgroundSyncInterval;
            _OriChangeLogCleanUpInterval = param.ChangeLogCleanUpInterval;
            _IsConnectionModeAutoOnlineOfflineSet = param.AutoOnlineOfflineOn;
            return param;
        }

        /// <summary>
        /// Processes the export app data button click.
        /// </summary>
        private void OnExportAppDataButtonClicked(MNRect buttonRect)
        {
            AppDataExporter appDataExporter = new AppDataExporter(SessionManager.Instance.FileHelper);
            // Export is anchored at the clicked button's rectangle and uses the current
            // configuration name.
            appDataExporter.StartExport(_View, buttonRect, SessionManager.Instance.LoginConfiguration.ConfigurationName);
        }

        /// <summary>
        /// Clears all login preferences
        /// </summary>
        private void OnResetDialogClicked(object owner)
        {
            // Preferences are cleared only after a Yes; owner anchors the question dialog.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.QUESTION_DIALOG_ARE_YOU_SURE,
                (yes) =>
                {
                    if (yes)
                    {
                        DontAskOrRememberHelper.ClearPreferences();
                    }
                }, owner);
        }

        /// <summary>
        /// Processes the delete cacheable images button click.
        /// </summary>
        private void OnDeleteCacheableImagesClicked(object owner)
        {
            // Passes true to DeleteFiles only after confirmation; a No does nothing.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.QUESTION_DELETE_CACHEABLE_FILES,
                (yes) =>
                {
                    if (yes)
                    {
                        SessionManager.Instance.CacheableFileDownloader.DeleteFiles(true);
                    }
                }, owner);
        }

        /// <summary>
        /// Processes the delete flow filter button click.
        /// </summary>
        private void OnDeleteFlowFiltersClicked(object owner)
        {
            // After confirmation, deletion runs on a background worker. owner is captured so the
            // worker's warning dialog is anchored to the same owner.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.QUESTION_DELETE_FLOW_FILTERS, delegate(bool yes)
            {
                if (yes)
                {
                    BackgroundWorkStarter.Start(_View, (p) => { DeleteFlowFilterThreadStart(p, owner); }, DeleteFlowFilterThreadFinish);
                }
            }, owner);
        }

        /// <summary>
        /// Deletes the flow filters in a different thread.
        /// </summary>
        private void DeleteFlowFilterThreadStart(IProgressView progress, object owner)
        {
            progress.ProgressMessage = Strings.PLEASE_WAIT;

            // The first pass collects the filters of every page that has a flow filter field. This
            // lets the offline warning be shown once, before any filter is changed.
            List<FlowFilterItem> flowFiltersForDelete = new List<FlowFilterItem>();

            bool showWarning = false;
            foreach (Page page in SessionManager.Instance.Configuration.Pages)
            {
                if (page.HasFlowFilterField)
                {
                    IList<FlowFilterItem> flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name);
                    if (flowFilters.Count > 0)
                    {
                        // Once one offline page with filters has been found, the warning stays on.
                        if (!showWarning)
                        {
                            showWarning = page.IsOffline;
                        }
                        flowFiltersForDelete.AddRange(flowFilters);
                    }
                }
            }

            if (showWarning)
            {
                progress.ShowWarning(Strings.QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD, owner);
            }

            // Read once. After a disconnect below it is switched off, so the remaining filters are
            // only stored locally.
            bool isOnline = ConnectionStateManager.Inst.IsUploadPossible;

            // Every cleared filter gets the same UTC tick timestamp.
            long ticks = DateTime.Now.ToUniversalTime().Ticks;

            foreach (FlowFilterItem flowFilter in flowFiltersForDelete)
            {
                flowFilter.RealValue = string.Empty;
                flowFilter.VisibleValue = string.Empty;
                // ModifiedTime stays set for filters that are not uploaded and becomes null only
                // after a successful upload.
                flowFilter.ModifiedTime = ticks;

                Page flowFilterPage = SessionManager.Instance.Configuration.GetPageByName(flowFilter.PageName);
                // Upload is attempted only for pages that are not offline, and only while upload
                // is still possible.
                if (!flowFilterPage.IsOffline)
                {
                    if (isOnline)
                    {
                        try
                        {
                            SessionManager.Instance.ServerCaller.UploadFlowFilterItem(flowFilter.PageName, flowFilter.FieldName, flowFilter.RealValue, flowFilter.VisibleValue);
                            flowFilter.ModifiedTime = null;
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                            // A disconnect does not stop the loop: the error is shown, this filter
                            // is stored with its timestamp, and all later filters skip the upload.
                            // Any other exception is rethrown and ends the loop. Earlier filters
                            // are then already stored and later ones are left unchanged.
                            if (AldeLinServiceCaller.IsDisconnectedException(ex))
                            {
                                progress.Show(Strings.ERROR_TITLE, ex.Message);
                                isOnline = false;
                                SessionManager.Instance.DatabaseManager.UpdateFlowFilters(new FlowFilterItem[] { flowFilter });
                                continue;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                // Every filter is stored, whether or not it was uploaded. The continue above only
                // avoids storing the disconnected one twice.
                SessionManager.Instance.DatabaseManager.UpdateFlowFilters(new FlowFilterItem[] { flowFilter });
            }
        }

        /// <summary>
        /// Called when the flow filter deletion has finished.
        /// </summary>
        private void DeleteFlowFilterThreadFinish(Exception ex)
        {
            // ex is null on success. Otherwise the error is logged and shown as a warning.
            if (ex != null)
            {
                Trace.LogError(ex);
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.Message, null, this);
            }
        }

        /// <summary>
        /// Processes the configure printers button click.
        /// </summary>
        private void OnConfigurePrinterButtonClicked(object owner)
        {
            // Opens the printer list in a modal dialog. Its Add button opens the printer settings
            // dialog with the list controller as owner, so that dialog stacks above the list
            // rather than above the settings page.
            var view = MNPlatform.Inst.ViewFactory.CreatePrinterListView();
            var controller = new PrinterListController(view, _View);
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
            buttons.Add(new ModalDialogButtonText(Strings.PRINT_ADD_PRINTER, null, (rect) =>
                {
                    var settingsView = MNPlatform.Inst.ViewFactory.CreatePrinterSettingsView();
                    var settingsController = new PrinterSettingsController(settingsView, controller, null);
                    MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(controller, Strings.PRINT_PRINTER_SETTINGS, settingsController, settingsController.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null);
                    return false;
                })
            );
            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Close));
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.PRINT_PRINTERS, controller, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null);
        }

        /// <summary>
        /// Invoked when the app shortcuts were turned on or off. Reconfigures the barcode.
        /// </summary>
        private void OnShortcutsChanged()
        {
            // Acts only when shortcuts are being turned on while the snapshot's mode is character
            // mode and the key-event reader has an empty prefix. In every other case nothing is
            // asked.
            if (_View.ShortcutsEnabled && _BarcodeSettings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode && BarcodeManager.GetBarcodeReaderHandlerWithKeyEventPrefix().Prefix.Count == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.SETTINGS_BARCODE_CHARACTER_MODE_RESET,
                    (yes) =>
                    {
                        if(yes)
                        {
                            // Yes saves the view's current barcode settings with prefix/postfix
                            // clearing allowed, then deinitializes the barcode manager.
                            MNBarcodeSettings sett = GetCurrentBarcodeSettings();
                            SaveBarcodeSettings(sett, true);
                            BarcodeHelper.DeinitializeBarcodeManager();

                            _View.ShortcutsEnabled = true;
                        }
                        else
                        {
                            // No turns the switch back off, so SaveSettings sees no shortcut
                            // change.
                            _View.ShortcutsEnabled = false;
                        }
                    }, this);
            }
        }

        /// <summary>
        /// Invoked when the auto online offline option changed. the connection monitoring interval list should be overwritten.
        /// </summary>
        private void OnAutoOnlineOfflineChanged(bool enabled)
        {
            // Because init is false, the view's current index is translated from the old list
            // layout to the new one.
            SetConnectionMonitoringList(enabled, false);
        }

        /// <summary>
        /// Invoked when the cacheable files location changed.
        /// </summary>
        private void OnCacheableFilesLocationChanged(bool useExternal)
        {
            // The stored setting holds "internal", so it is negated for the comparison. When the
            // request matches what is already stored, there is nothing to move.
            if (useExternal == !SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true))
            {
                return;
            }
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.LOG_OUT_MESSAGE_TITLE, Strings.QUESTION_MOVE_CACHEABLE_FILES,
                    (result) =>
                    {
                        if (result)
                        {
                            // move files
                            string srcDir = SessionManager.Instance.FileHelper.GetCardImagesDir();
                            // Moving to external: the setting and the file helper's flag are
                            // switched first. Then the destination folder on the SD card is
                            // created and each file except Index.xml is moved.
                            if (useExternal)
                            {
                                SessionManager.Instance.SettingsByLogin.SaveSetting("CacheableImagesLocation", !useExternal);
                                MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = useExternal;
                                string destDir = MNPlatform.Inst.SystemFileHelper.CombinePath(MNPlatform.Inst.SystemFileHelper.GetSDCardFolder(), srcDir);
                                MNPlatform.Inst.SystemFileHelper.CreateDirectory(destDir);

                                foreach (string fileName in MNPlatform.Inst.SystemFileHelper.GetFiles(srcDir, "*.*"))
                                {
                                    if (fileName == "Index.xml")
                                    {
                                        continue;
                                    }

                                    string fullPath = MNPlatform.Inst.SystemFileHelper.CombinePath(srcDir, fileName);
                                    MNPlatform.Inst.SystemFileHelper.MoveFile(fullPath, fullPath, true, false);
                                }
                            }
                            else
                            {
                                // Moving to internal reverses that order. Files are moved while
                                // the helper flag still points to external, and only afterwards
                                // are the setting and the flag switched.
                                foreach (string directory in MNPlatform.Inst.SystemFileHelper.GetFiles(srcDir, "*", true))
                                {
                                    string fullPath = MNPlatform.Inst.SystemFileHelper.CombinePath(srcDir, directory);
                                    MNPlatform.Inst.SystemFileHelper.MoveFile(fullPath, fullPath, true, true);
                                }

                                SessionManager.Instance.SettingsByLogin.SaveSetting("CacheableImagesLocation", !useExternal);
                                MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = useExternal;
                            }
                        }
                        else
                        {
                            // No puts the view's switch back. Setting the internal flag to the
                            // requested external value restores the state from before the change.
                            _View.CacheableFilesLocationInternal = useExternal;
                        }
                    });
        }

        /// <summary>
        /// Invoked when the export settings button is clicked.
        /// </summary>
        private void OnExportSettingsButtonClicked(MNRect buttonRect)
        {
            // Export and import both use the current login configuration, are anchored at the
            // clicked button, and are owned by this controller.
            new DeviceSettingsHelper().StartExport(this, SessionManager.Instance.LoginConfiguration, buttonRect);
        }

        /// <summary>
        /// Invoked when the import settings button is clicked.
        /// </summary>
        private void OnImportSettingsButtonClicked(MNRect buttonRect)
        {
            new DeviceSettingsHelper().StartImport(this, SessionManager.Instance.LoginConfiguration, true, true, buttonRect);
        }

        /// <summary>
        /// Sets the connection monitoring list. The list is different if the offline login option was set from client.
        /// no monitoring option is not available if the offline logon it turned on.
        /// </summary>
        /// <param name="enabled">The offline option is set from client or not</param>
        private void SetConnectionMonitoringList(bool enabled, bool init)
        {
            List<string> connUpdateSecList = new List<string>();
            int conUpdate = 0;
            // When rebuilding after a toggle, the interval selected in the old layout is found
            // first. Turning auto mode on means the old list had Never at index 0, so Never
            // becomes a default of 10 and index n means INTERVALS[n-1]. Turning it off means the
            // old list had no Never entry, so index 2 means INTERVALS[2].
            if (!init)
            {
                if (enabled && _View.ConnectionMonitoringIntervalIndex == 0)
                {
                    conUpdate = 10;
                }
                else
                {
                    conUpdate = ConnectionStateMonitor.INTERVALS[_View.ConnectionMonitoringIntervalIndex - (enabled ? 1 : 0)];
                }
            }
            else
            {
                // At construction, the stored interval is used instead of the view's index.
                conUpdate = ConnectionStateMonitorHelper.GetInterval();
            }
            int selectedIndex = 0;
            // Never appears only while auto online/offline is off. It sits at index 0 and pushes
            // every interval down one place.
            if (!enabled)
            {
                _IsNeverConnMonitoringOptionVisible = true;
                connUpdateSecList.Add(Strings.CONN_MONITORING_INTERVAL_NEVER);
            }
            else
            {
                _IsNeverConnMonitoringOptionVisible = false;
            }

            for (int i = 0; i < ConnectionStateMonitor.INTERVALS.Length; i++)
            {
                connUpdateSecList.Add(ConnectionStateMonitor.INTERVALS[i] + " " + Strings.TEXT_SECS);
                // A zero interval matches no entry and leaves selectedIndex at 0, which is Never
                // when that entry is shown. An interval not found in INTERVALS also falls back to
                // index 0.
                if (conUpdate > 0 && conUpdate == ConnectionStateMonitor.INTERVALS[i])
                {
                    selectedIndex = i + (enabled ? 0 : 1);
                }
            }

            // The baseline moves with the list: it drops by one when Never is removed and rises by
            // one when Never is added. SaveSettings then sees a change only if the user picked
            // another interval. Example: baseline 3 with Never shown becomes 2 once Never is
            // removed, and both point at INTERVALS[2].
            if (init)
            {
                _ConnMonitoringIntervalSelectedIndex = selectedIndex;
            }
            else
            {
                if (enabled)
                {
                    --_ConnMonitoringIntervalSelectedIndex;
                }
                else
                {
                    ++_ConnMonitoringIntervalSelectedIndex;
                }
            }
            _View.SetConnMonitoringListAndIndex(connUpdateSecList, selectedIndex);
        }

        /// <summary>
        /// Invoked when the barcode mode changed in the view.
        /// </summary>
        public void OnBarcodeModeChanged(int? selectedIndex, bool isNfcTurnedOn)
        {
            IList<BarcodeReaderHandlerBase> notNfcHandlers = BarcodeManager.GetAvalailableNotNfcHandlers();

            for (int i = 0; i < notNfcHandlers.Count; i++)
            {
                // Only the selected radio button's configure action is enabled; a null index
                // enables none.
                _View.SetBarcodeModeConfigurationEnabled(i, i == selectedIndex);
            }

            // With no scanner selected and NFC off, all focus behaviour choices are disabled.
            if (!selectedIndex.HasValue && !isNfcTurnedOn)
            {
                EnableFocusBehaviors(false);
                return;
            }

            // A camera reader with NFC off forces focus behaviour to Off and locks the choices.
            // With NFC on, or with any other reader, all three choices stay available.
            bool cameraSelected = selectedIndex.HasValue && BarcodeManager.GetAvalailableNotNfcHandlers()[selectedIndex.Value] is BarcodeReaderHandlerCameraBase && !isNfcTurnedOn;
            if (cameraSelected)
            {
                _View.SetFocusBehavior(BarcodeFocusBehavior.Off);
            }

            EnableFocusBehaviors(!cameraSelected);
        }

        private void EnableFocusBehaviors(bool enabled)
        {
            // Enables or disables all three focus behaviour options together.
            _View.EnableFocusBehavior(BarcodeFocusBehavior.Off, enabled);
            _View.EnableFocusBehavior(BarcodeFocusBehavior.NextFieldAfterScan, enabled);
            _View.EnableFocusBehavior(BarcodeFocusBehavior.SmartScanning, enabled);
        }

        /// <summary>
        /// Processes the ok operation.
        /// </summary>
        /// <returns>True if the dialog should be closed</returns>
        public bool OnOkClicked()
        {
            // Always returns false. The dialog is hidden later by FinishOnOkClicked when the
            // worker's result asks for it, or stays open on a validation error. An exception from
            // the worker is shown as an error and skips FinishOnOkClicked.
            BackgroundWorkStarter.StartWithRet<OnOkResult>(_View, (p) => { return OnOkThread(p); },
                (ex, res) =>
                {
                    if (ex != null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
                    }
                    else
                    {
                        FinishOnOkClicked(res);
                    }
                });
            return false;
        }

        /// <summary>
        /// Finishes the on ok operation.
        /// </summary>
        /// <remarks>Should be called on the main thread</remarks>
        private void FinishOnOkClicked(OnOkResult res)
        {
            // Restart takes priority over every other flag. The close action gets a callback that
            // deinitializes the barcode manager and exits the application, and the dialog is not
            // hidden here.
            if (res.RestartNeeded)
            {
                _CloseAction((Action)(() =>
                {
                    BarcodeHelper.DeinitializeBarcodeManager();
                    MNPlatform.Inst.ExitApplication();
                }));
            }
            else
            {
                // Set on validation errors. The radio selection is restored to the stored mode,
                // found with the same index search the constructor uses.
                if (res.ResetBarcodeSettingsNeeded)
                {
                    int? selectedIndex;
                    CollectBarcodeModeRadioButtonInfos(_BarcodeSettings.BarcodeScannerMode, out selectedIndex);
                    _View.SetBarcodeScannerMode(selectedIndex, _BarcodeSettings.IsNfcEnabled);
                }

                // Logout skips the close action and only sets the public flag. The dialog is still
                // hidden below if CloseNeeded is set.
                if (res.LogoutNeeded)
                {
                    LogoutNeeded = true;
                }
                else if (res.CloseCallNeeded)
                {
                    // The callback handed to the close action decides re-initialization: all
                    // readers with the saved settings, NFC only, or nothing.
                    if (res.ReInitBarcodeSettings)
                    {
                        _CloseAction(delegate()
                        {
                            BarcodeHelper.DeinitializeBarcodeManager();
                            BarcodeHelper.InitializeReaders(res.BarcodeSettingToSave);
                        });
                    }
                    else if (res.ReInitOnlyNFC)
                    {
                        _CloseAction(delegate()
                        {
                            BarcodeHelper.DeinitializeBarcodeManager();
                            BarcodeHelper.InitializeNFCScanner(res.BarcodeSettingToSave.IsNfcEnabled);
                        });
                    }
                    else
                    {
                        _CloseAction(null);
                    }
                }

                // CloseNeeded is true unless validation returned Error.
                if (res.CloseNeeded)
                {
                    // close the dialog
                    MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
                }
            }
        }

        /// <summary>
        /// Called when the ok button clicked in a worker thread.
        /// </summary>
        /// <returns>True if the dialog should be closed</returns>
        private OnOkResult OnOkThread(IProgressView progressView)
        {
            bool needBarcodeReInit = false;

            progressView.ProgressMessage = Strings.PLEASE_WAIT;

            OnOkResult ret = new OnOkResult();

            MNBarcodeSettings sett = GetCurrentBarcodeSettings();

            // Validation may ask yes/no questions through the progress view, which returns the
            // answer to this worker thread.
            ValidateAction action = CheckSettings(sett.BarcodeScannerMode, sett, progressView);

            // Error returns at once with nothing saved. The other actions only set flags and fall
            // through to saving, and Save sets no flag.
            switch (action)
            {
                case ValidateAction.SaveAndRestartApp:
                    ret.RestartNeeded = true;
                    break;
                case ValidateAction.SaveAndDiscardBarcodeSettings:
                    ret.CloseCallNeeded = true;
                    break;
                case ValidateAction.SaveAndLogout:
                    ret.LogoutNeeded = true;
                    break;
                case ValidateAction.Error:
                    ret.CloseNeeded = false;
                    ret.ResetBarcodeSettingsNeeded = true;
                    return ret;
            }

            // A focus behaviour change, or a change in mode, NFC or the reinit flag, sets the same
            // re-initialization flags. The second check overwrites BarcodeSettingToSave with the
            // same sett.
            if (sett.FocusBehavior != _BarcodeSettings.FocusBehavior)
            {
                // re-initialization
                ret.BarcodeSettingToSave = sett;
                ret.ReInitBarcodeSettings = true;
                ret.CloseCallNeeded = true;
            }

            if (sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode || sett.IsNfcEnabled != _BarcodeSettings.IsNfcEnabled || _BarcodeManagerReinitNeeded)
            {
                // Clearing the prefix/postfix on save is requested only for a mode change on
                // WinCE.
                needBarcodeReInit = sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode && MNPlatform.Inst.PlatformType == MNPlatformType.WinCE;

                // re-initialization
                ret.BarcodeSettingToSave = sett;
                ret.ReInitBarcodeSettings = true;
                ret.CloseCallNeeded = true;
            }

            // SaveSettings runs for every non-error action. A true result (shortcut or cache
            // location changed) makes the close action run.
            if (SaveSettings())
            {
                ret.CloseCallNeeded = true;
            }

            // Barcode settings are written only when one of the checks above chose them.
            if (ret.BarcodeSettingToSave != null)
            {
                SaveBarcodeSettings(ret.BarcodeSettingToSave, needBarcodeReInit);
            }

            // An unconfigured character or serial mode lands here. After saving, the close action
            // re-initializes only NFC, using the view's NFC flag, and ReInitBarcodeSettings is
            // cleared so FinishOnOkClicked takes the NFC branch. The reader steps below are
            // skipped.
            if (action == ValidateAction.SaveAndDiscardBarcodeSettings)
            {
                ret.ReInitOnlyNFC = true;
                ret.BarcodeSettingToSave = sett;
                ret.ReInitBarcodeSettings = false;

                return ret;
            }

            // When the chosen mode equals the stored mode and the active reader has that type, the
            // keyboard reader is reset and the other three reader types are enabled.
            if (BarcodeManager.IsInitialized)
            {
                if (sett.BarcodeScannerMode == BarcodeScannerMode.CharacterMode && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode
                    && BarcodeManager.Reader is BarcodeReaderKeyboardBase)
                {
                    BarcodeManager.KeyboardReaderInstance.Reset();
                }

                if (sett.BarcodeScannerMode == BarcodeScannerMode.Serial
                    && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.Serial
                    && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.Serial)
                {
                    BarcodeManager.Reader.IsEnabled = true;
                }

                if (sett.BarcodeScannerMode == BarcodeScannerMode.SocketMobile
                    && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.SocketMobile
                    && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.SocketMobile)
                {
                    BarcodeManager.Reader.IsEnabled = true;
                }

                if (sett.BarcodeScannerMode == BarcodeScannerMode.DeviceSpecific
                    && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.DeviceSpecific
                    && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.DeviceSpecific)
                {
                    BarcodeManager.Reader.IsEnabled = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks the settings.
        /// </summary>
        /// <param name="barcodeMode">The current barcode mode</param>
        /// <param name="sett">The current barcode settings</param>
        /// <returns>The check result</returns>
        private ValidateAction CheckSettings(BarcodeScannerMode barcodeMode, MNBarcodeSettings sett, IProgressView progressView)
        {
            ValidateAction ret = ValidateAction.Save;
            bool needsLogout = false;
            // Reading the numeric view values may throw. A FormatException shows a format message,
            // any other exception shows its own message, and both return Error.
            try
            {
                // Range rule: the sync interval must be at least 1 while sync is on, and the
                // cleanup interval must always be at least 1.
                if ((_View.BGSyncInterval < 1 && _View.BGSyncEnabled) || (_View.ChangeLogCleanUpInterval < 1))
                {
                    return ValidateAction.Error;
                }
            }
            catch (FormatException)
            {
                progressView.Show(Strings.ERROR_TITLE, Strings.FORMAT_ERROR);
                return ValidateAction.Error;
            }
            catch (Exception ex)
            {
                progressView.Show(Strings.ERROR_TITLE, ex.Message);
                return ValidateAction.Error;
            }

            // Changing auto online/offline needs a new login. Declining the question cancels OK
            // with Error; accepting records a logout that is applied at the end.
            if (_View.IsConnectionModeAutoOnlineOfflineSet != _IsConnectionModeAutoOnlineOfflineSet)
            {
                if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.AUTO_ONLINE_OFFLINE_LOGIN_NEEDED, this))
                {
                    return ValidateAction.Error;
                }

                needsLogout = true;
            }

            // Off, DeviceSpecific and Camera ask for a restart only on WinCE, and only when the
            // mode changed. CharacterMode and Serial with invalid handler settings can still be
            // saved after confirmation, but then only NFC is re-initialized. Declining any
            // question returns Error; other modes keep Save.
            switch (barcodeMode)
            {
                case BarcodeScannerMode.Off:
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE && sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;
                case BarcodeScannerMode.DeviceSpecific:
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE && sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;
                case BarcodeScannerMode.CharacterMode:
                    if (sett.BarcodeScannerMode == BarcodeScannerMode.CharacterMode && !BarcodeManager.GetBarcodeReaderHandlerKeyboard().IsSettingsValid)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_CHARACTER_MODE_NOT_CONFIGURED_QUESTION, this))
                        {
                            return ValidateAction.Error;
                        }

                        ret = ValidateAction.SaveAndDiscardBarcodeSettings;
                    }
                    break;
                case BarcodeScannerMode.Camera:
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE && sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;
                case BarcodeScannerMode.Serial:
                    if (sett.BarcodeScannerMode == BarcodeScannerMode.Serial && !BarcodeManager.GetBarcodeReaderHandlerSerial().IsSettingsValid)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_SERIAL_MODE_NOT_CONFIGURED_QUESTION, this))
                        {
                            return ValidateAction.Error;
                        }

                        ret = ValidateAction.SaveAndDiscardBarcodeSettings;
                    }
                    break;
            }

            // Restart takes precedence over logout. Otherwise a needed logout replaces both Save
            // and SaveAndDiscardBarcodeSettings.
            if (needsLogout && ret != ValidateAction.SaveAndRestartApp)
            {
                return ValidateAction.SaveAndLogout;
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Processes the cancel / close button press.
        /// </summary>
        /// <returns>True if the dialog should be closed</returns>
        public bool OnCloseClicked()
        {
            // If a Deinit-style configuration left the manager down, the readers are recreated
            // from the stored settings. Always returns true, so the dialog closes.
            if (_BarcodeManagerReinitNeeded && !BarcodeManager.IsInitialized)
            {
                BarcodeHelper.InitializeReaders(ReadBarcodeSettings());
            }

            return true;
        }

        /// <summary>
        /// Saves the barcode settings to the storage
        /// </summary>
        private static void SaveBarcodeSettings(MNBarcodeSettings sett, bool clearPrefixPostfixIfNeeded)
        {
            // Tests the mode still stored before this call replaces it, so the prefix/postfix is
            // cleared whenever the previous mode was character or serial.
            if (clearPrefixPostfixIfNeeded && (BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode || BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.Serial))
            {
                BarcodeManager.GetBarcodeReaderHandlerWithPrefix().ClearPrefixPostFix(SessionManager.Instance.AppSettings);
            }

            // Each handler's own configuration is written before the general barcode settings are
            // replaced and saved.
            foreach (BarcodeReaderHandlerBase handler in BarcodeManager.GetAvalailableNotNfcHandlers())
            {
                handler.SaveConfiguredSettings(SessionManager.Instance.AppSettings);
            }

            BarcodeSettingsManager.Instance.Settings = sett;
            BarcodeSettingsManager.Instance.SaveSettings();
        }

        /// <summary>
        /// Saves the barcode settings to the storage
        /// </summary>
        private static void SaveOnlyNFCSettings(MNBarcodeSettings sett)
        {
            // Replaces the current settings object but persists only the NFC part.
            BarcodeSettingsManager.Instance.Settings = sett;
            BarcodeSettingsManager.Instance.SaveNFCSettings();
        }

        /// <summary>
        /// Saves the "simple" settings into the storage.
        /// </summary>
        public bool SaveSettings()
        {
            // Writes each setting only if the view's value differs from the original loaded at
            // construction. Returns true when shortcuts or the cache location changed.
            bool barcodeManagerReInit = false;

            if (_View.ShowToastMessagesEnabled != _OriShowToastMessagesEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ShowToastMessages", _View.ShowToastMessagesEnabled);
            }
            if (_View.DisableVirtualKeyboardEnabled != _OriDisableVirtualKeyboardEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("DisableVirtualKeyboard", _View.DisableVirtualKeyboardEnabled);
            }
            if (_View.PlaySoundOnModificationEnabled != _OriPlaySoundOnModificationEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("PlaySoundOnModification", _View.PlaySoundOnModificationEnabled);
            }
            if (_View.UseYourLocationEnabled != _OriUseYourLocationEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("UseYourLocation", _View.UseYourLocationEnabled);
            }
            if (_View.CloseWindowOnEnterEscEnabled != _OriCloseWindowOnEnterEscEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("CloseWindowOnEnterEsc", _View.CloseWindowOnEnterEscEnabled);
                // Applied to the live shortcut settings as well as stored.
                SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled = _View.CloseWindowOnEnterEscEnabled;
            }
            if (_View.ChangeLogCleanUpInterval != _OriChangeLogCleanUpInterval)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogCleanUpInterval", _View.ChangeLogCleanUpInterval);
            }
            if (_View.BGSyncEnabled != _OriBGSyncEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("BGSyncEnabled", _View.BGSyncEnabled);
            }
            if (_View.BGSyncInterval != _OriBGSyncInterval)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("BGSyncInterval", _View.BGSyncInterval);
            }
            if (_View.ShortcutsEnabled != _OriShortCutEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ShortcutEnabled", _View.ShortcutsEnabled);
                SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled = _View.ShortcutsEnabled;
                barcodeManagerReInit = true;
            }
            if (_View.CacheableFilesLocationInternal != _OriUseInternalStorageForCacheableFiles)
            {
                barcodeManagerReInit = true;
            }
            
            // Passes 0 to the synchronizer when sync is off, and otherwise the view's interval.
            if (_View.BGSyncEnabled != _OriBGSyncEnabled || _View.BGSyncInterval != _OriBGSyncInterval)
            {
                BackgroundSynchronizer.Instance.SetInterval(_View.BGSyncEnabled ? _View.BGSyncInterval : 0);
            }

            // Index to seconds: with Never shown, index 0 means 0 and index n means
            // INTERVALS[n-1]; without Never, index n means INTERVALS[n].
            int connUpdStepIndx = _View.ConnectionMonitoringIntervalIndex;
            if (connUpdStepIndx != _ConnMonitoringIntervalSelectedIndex)
            {
                int connUpdSec;
                if(connUpdStepIndx == 0 && _IsNeverConnMonitoringOptionVisible)
                {
                    connUpdSec = 0;
                }
                else
                {
                    connUpdSec = ConnectionStateMonitor.INTERVALS[connUpdStepIndx - (_IsNeverConnMonitoringOptionVisible ? 1 : 0)];
                }

                SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringInterval", connUpdSec);
                ConnectionStateMonitor.Instance.SetInterval(connUpdSec);
            }

            bool connectionModeAutoOnlineOfflineSet = _View.IsConnectionModeAutoOnlineOfflineSet;
            // Turning auto mode off stores Offline or Online according to the current live
            // connection state.
            if(connectionModeAutoOnlineOfflineSet != _IsConnectionModeAutoOnlineOfflineSet)
            {
                CurrentConnectionMode connMode = (connectionModeAutoOnlineOfflineSet ? CurrentConnectionMode.AutoOnlineAutoOffline :
                    (ConnectionStateManager.Inst.IsOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online));

                SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int)connMode);
            }
            
            // Picture size is stored in app-wide settings, not per login.
            if (_View.PictureSizeWidth != _OriPictureSizeWidth)
            {
                SessionManager.Instance.AppSettings.SaveSetting("SettingsPhotoSizeW", _View.PictureSizeWidth);
            }
            if (_View.PictureSizeHeight != _OrPictureSizeHeight)
            {
                SessionManager.Instance.AppSettings.SaveSetting("SettingsPhotoSizeH", _View.PictureSizeHeight);
            }

            return barcodeManagerReInit;
        }

        /// <summary>
        /// Retireves the barcode settings from the view and checks that is the selected barcode mode supported or not.
        /// </summary>
        private MNBarcodeSettings GetCurrentBarcodeSettings()
        {
            MNBarcodeSettings sett = _View.GetBarcodeSettings();
            // A null index maps to Off. Otherwise the radio index is mapped back through the same
            // handler list used to build the buttons, so that list's order must not change while
            // the page is open.
            if (sett.SelectedBarcodeModeIndex == null)
            {
                sett.BarcodeScannerMode = BarcodeScannerMode.Off;
            }
            else
            {
                sett.BarcodeScannerMode = BarcodeHelper.GetScannerModeByReaderHandler(BarcodeManager.GetAvalailableNotNfcHandlers()[sett.SelectedBarcodeModeIndex.Value]);
            }

            return sett;
        }

        /// <summary>
        /// Configures the barcode mode.
        /// </summary>
        private void OnConfigureBarcodeModeButtonClicked(int index)
        {
            BarcodeReaderHandlerBase readInfo = BarcodeManager.GetAvalailableNotNfcHandlers()[index];
            bool isDisableEnableNeeded = false;
            // Deinit handlers need the whole barcode manager down while they are configured.
            // Disable handlers only need the active reader switched off, and only when this
            // handler is the active, enabled one.
            if (readInfo.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit)
            {
                BarcodeHelper.DeinitializeBarcodeManager();
            }
            else if (readInfo.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Disable
                && BarcodeManager.ReaderHandler == readInfo && BarcodeManager.IsReaderEnabled)
            {
                BarcodeManager.Reader.IsEnabled = false;
                isDisableEnableNeeded = true;
            }

            readInfo.ShowConfigurationDialog(this, (ok) =>
            {
                // The reader disabled above is re-enabled whether the dialog was confirmed or
                // cancelled.
                if (isDisableEnableNeeded)
                {
                    BarcodeManager.Reader.IsEnabled = true;
                }

                // On cancel, a deinitialized manager is rebuilt from the snapshot. On confirm it
                // stays down until OK or close re-initializes it.
                if (!ok && readInfo.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit)
                {
                    BarcodeHelper.DeinitializeBarcodeManager();
                    BarcodeHelper.InitializeReaders(_BarcodeSettings);
                }

                // Marks that OK must re-initialize the barcode readers even if no barcode setting
                // changed.
                if (readInfo.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit
                    || readInfo.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Disable)
                {
                    _BarcodeManagerReinitNeeded = true;
                }
            });
        }

        /// <summary>
        /// Show the connection interval  context menu.
        /// </summary>
        private void ShowConnectionIntervalContext(MNRect rect, IList<string> intervalTexts)
        {
            List<MNMenuItem> ret = new List<MNMenuItem>();
            for (int i = 0; i < intervalTexts.Count; i++)
            {
                // Menu ids are the item indexes as strings and are parsed back into the view's
                // index, so menu order must match the list built by SetConnectionMonitoringList.
                ret.Add(new MNMenuItem(i.ToString(), intervalTexts[i]));
            }

            MNPlatform.Inst.ModalMenuHandler.Show(ret, (x) =>
            {
                _View.ConnectionMonitoringIntervalIndex = Int32.Parse(x);

            }, this, rect);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Dropping the close action releases the owner's callback after the base cleanup.
            _CloseAction = null;
        }

        /// <summary>
        /// Carries the worker's decisions from OnOkThread to FinishOnOkClicked on the main thread.
        /// </summary>
        class OnOkResult
        {
            public bool CloseNeeded { get; set; }
            public bool RestartNeeded { get; set; }
            public bool CloseCallNeeded { get; set; }
            public bool LogoutNeeded { get; set; }
            public bool ResetBarcodeSettingsNeeded { get; set; }
            public bool ReInitOnlyNFC { get; set; }
            public bool ReInitBarcodeSettings { get; set; }
            public MNBarcodeSettings BarcodeSettingToSave { get; set; }

            public OnOkResult()
            {
                // Defaults to closing; only a validation error clears it.
                this.CloseNeeded = true;
            }
        }

        /// <summary>
        /// Outcome of CheckSettings. OnOkThread maps each value to OnOkResult flags, and Save adds
        /// none.
        /// </summary>
        enum ValidateAction
        {
            SaveAndRestartApp,
            SaveAndDiscardBarcodeSettings,
            SaveAndLogout,
            Error,
            Save
        }
    }
}
