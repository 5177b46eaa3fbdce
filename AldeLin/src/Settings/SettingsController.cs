/*
 * Runs the settings dialog. The constructor reads the stored per-login and app-wide values, keeps
 * copies of them in the _Ori* and related fields, and passes them with a set of callbacks to
 * ISettingsView.Init. The UI callbacks handle one-off actions directly, often through
 * BackgroundWorkStarter with a progress view: PIN, cache and flow-filter deletion, printers,
 * import/export and reader configuration. On OK, OnOkThread runs as background work. It calls
 * CheckSettings to validate and ask questions, SaveSettings to write only the values that differ
 * from the copies, and then saves the barcode settings if they changed. FinishOnOkClicked then
 * restarts the app, flags a logout, reinitializes readers or closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Resources.Strings;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Barcode;
using AldeLin.Utils.Modal;
using AldeLin.Model.Configuration;
using AldeLin.WebService;
using AldeLin.Settings.PrinterSettings;
using AldeLin.Synchronization;
using AldeLin.Calendar;
using AldeLin.Common;

namespace AldeLin.Settings
{
    /// <summary>
    /// Has a fixed lifecycle: it is built with the view and a close action, driven by the view
    /// callbacks, and ended through OnOkClicked or OnCloseClicked and then Destroy. The _Ori*
    /// fields must keep the values from construction time, because SaveSettings compares the
    /// current view state against them to decide what to persist.
    /// </summary>
    public class SettingsController : ControllerBase
    {
        /// <summary>
        /// Which import/export targets the platform offers; computed by ImportExportVisibilty and
        /// used by both the export and import button handlers.
        /// </summary>
        private enum ImportExportSettingsVisibility
        {
            None,
            File,
            Server,
            Both,
        }

        /// <summary>
        /// Outcome of CheckSettings. OnOkThread maps each value onto OnOkResult flags; Error stops
        /// the OK flow before anything is persisted.
        /// </summary>
        private enum ValidateAction
        {
            SaveAndRestartApp,
            SaveAndDiscardBarcodeSettings,
            SaveAndLogout,
            Error,
            Save,
        }

        /// <summary>
        /// Carries the decisions made in OnOkThread back to FinishOnOkClicked on completion. Every
        /// flag except CloseNeeded starts false.
        /// </summary>
        private class OnOkResult
        {
            public bool CloseNeeded { get; set; }
            public bool RestartNeeded { get; set; }
            public bool CloseCallNeeded { get; set; }
            public bool LogoutNeeded { get; set; }
            public bool ResetBarcodeSettingsNeeded { get; set; }
            public bool ReInitOnlyNFCAndRFID { get; set; }
            public bool ReInitBarcodeSettings { get; set;}
            public MNBarcodeSettings BarcodeSettingToSave { get; set; }
            public bool? IsBgSyncEnabledNew { get; set; }

            public OnOkResult()
            {
                // Closing is the default; only the ValidateAction.Error path sets this to false so
                // the dialog stays open for correction.
                this.CloseNeeded = true;
            }
        }

        /// <summary>
        /// Set by FinishOnOkClicked when the auto online/offline mode was toggled and confirmed;
        /// the caller reads it after the dialog is hidden.
        /// </summary>
        public bool LogoutNeeded { get; private set; }
        /// <summary>
        /// Filled only on a normal close without logout; IsBgSyncEnabled is null unless the
        /// background-sync switch itself changed.
        /// </summary>
        public ChangedSettings ChangedSettings { get; set; }

        private ISettingsView _View;
        /// <summary>
        /// Barcode settings as persisted when the dialog opened. OnOkThread compares against it to
        /// detect changes, and the cancel paths use it to restore the reader state.
        /// </summary>
        private MNBarcodeSettings _BarcodeSettings;
        /// <summary>
        /// Set after a reader configuration dialog that deinitialized or disabled the reader. It
        /// forces a barcode save and reinit on OK, and a reader init on close.
        /// </summary>
        private bool _BarcodeManagerReinitNeeded;
        private BarcodeTestHandler _BarcodeTestHandler;

        /// <summary>
        /// Receives an optional action to run after the dialog closes: exit, reader reinit, or null
        /// for a plain close. Cleared in Destroy.
        /// </summary>
        private Action<Action> _CloseAction;

        /// <summary>
        /// Values loaded in the constructor. SaveSettings writes a setting only when the view
        /// differs from its copy here.
        /// </summary>
        private bool _OriShowToastMessagesEnabled;
        private bool _OriPlaySoundOnErrorEnabled;
        private bool _OriPlaySoundOnSuccessEnabled;
        private bool _OriPlaySoundOnMessageEnabled;
        private bool _OriUseYourLocationEnabled;
        private bool _OriDisableVirtualKeyboardEnabled;
        private int _OriPictureSizeWidth;
        private int _OriPictureSizeHeight;
        private bool _OriCloseWindowOnEnterEscEnabled;
        private bool _OriBGSyncEnabled;
        private int _OriBGSyncInterval;
        private int _OriChangeLogCleanUpInterval;
        private bool _OriShortCutEnabled;
        /// <summary>
        /// Baseline index in the connection monitoring list the view currently shows. It is shifted
        /// by one whenever the "never" entry is added or removed, so SaveSettings can compare
        /// indices.
        /// </summary>
        private int _ConnMonitoringIntervalSelectedIndex;
        private bool _IsConnectionModeAutoOnlineOfflineSet;
        /// <summary>
        /// True while the interval list starts with the "never" entry, which is present only when
        /// auto online/offline is off. View index 0 then means interval 0.
        /// </summary>
        private bool _IsNeverConnMonitoringOptionVisible;
        private bool _OriUseInternalStorageForCacheableFiles;
        /// <summary>
        /// Index of the stored timeout in the timeout list; -1 if the stored value matches no
        /// entry.
        /// </summary>
        private int _ConnMonitoringIntervalTimeoutIndex;
        /// <summary>
        /// The log level is stored 1-based (default 4) while the view index is 0-based, hence the
        /// -1/+1 conversions.
        /// </summary>
        private int _OriLogLevelIndex;
        private bool _IsCalendarIntegrationEnabled;
        private bool _IsSynchronizationPageOpen;
        /// <summary>
        /// RFID settings edited in the RFID dialog but not yet saved; null until that dialog is
        /// accepted.
        /// </summary>
        private RFIDDeviceSettings _RFIDDeviceSettings;
        /// <summary>
        /// Drives the PIN button: true shows "reset", false shows "set up".
        /// </summary>
        private bool _PinProvided;

        #region Init

        /// <summary>
        /// The order of steps matters. _BarcodeSettings and _BarcodeTestHandler must exist before
        /// OnBarcodeModeChanged runs. CreateConnectionSettings must set
        /// _IsConnectionModeAutoOnlineOfflineSet before SetConnectionMonitoringList reads it.
        /// </summary>
        public SettingsController(ISettingsView view, Action<Action> closeAction, bool isSynchronizationPageOpen)
            : base(view)
        {
            // Snapshot taken before the view can change anything, so later comparisons see the
            // opened state.
            _BarcodeSettings = ReadBarcodeSettings();
            _View = view;
            _IsSynchronizationPageOpen = isSynchronizationPageOpen;

            // The scan-button option is offered only in device-specific mode, and only when that
            // reader reports the button as configurable.
            var isConfigAvailableSCButton = BarcodeManager.IsDeviceSpecificMode && BarcodeManager.DeviceReaderInstance.IsScanButtonConfigurable();
            var connectionSettings = CreateConnectionSettings();
            var barcodeSettings = new BarcodeSettingParam
            {
                Settings = BarcodeSettingsManager.Instance.Settings,
                IsScanButtonConfigurable = isConfigAvailableSCButton,
                IsNFCBarcodingAvailable = BarcodeManager.IsNFCAvailable,
                IsRFIDBarcodingAvailable = BarcodeManager.GetAvailableRFIDHandlers().Count > 0,
                IsRFIDFeatureEnabled = Utils.FeatureHelper.IsEnabled(Utils.MNFeature.RFID, SessionManager.Instance.Features)
            };

            // selectedIndex comes back null when the stored mode matches no available non-NFC/RFID
            // reader, for example when scanning is off.
            int? selectedIndex;
            barcodeSettings.RadioButtonInfos = CollectBarcodeModeRadioButtonInfos(_BarcodeSettings.BarcodeScannerMode, out selectedIndex);
            barcodeSettings.SelectedRadioButtonIndex = selectedIndex;
            // The test handler starts with the stored mode; OnBarcodeModeChanged keeps its
            // ScannerMode in step with the view.
            _BarcodeTestHandler = new BarcodeTestHandler(this, _View, _BarcodeSettings.BarcodeScannerMode);

            // Each _Ori field is assigned inside the argument list, so the value shown in the view
            // and the value later compared in SaveSettings are the same load. The two photo sizes
            // come from the app database; the other flags come from the per-login settings.
            _View.Init(barcodeSettings,
                _OriShowToastMessagesEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShowToastMessages", true),
                _OriPlaySoundOnErrorEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnError", false),
                _OriPlaySoundOnSuccessEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnSuccess", false),
                _OriPlaySoundOnMessageEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnMessage", false),
                _OriUseYourLocationEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("UseYourLocation", true),
                _OriDisableVirtualKeyboardEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false),
                _OriPictureSizeWidth = SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingsPhotoSizeW", 480),
                _OriPictureSizeHeight = SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingsPhotoSizeH", 640),                
                _OriCloseWindowOnEnterEscEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("CloseWindowOnEnterEsc", true),
                _OriShortCutEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShortcutEnabled", false),
                MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported,
                connectionSettings,
                OnBarcodeModeChanged,
                OnConfigureBarcodeModeButtonClicked,
                OnResetDialogClicked,
                OnDeleteFlowFiltersClicked,
                OnExportAppDataButtonClicked,                
                OnAutoOnlineOfflineChanged,
                OnConfigurePrinterButtonClicked,

                OnDeleteCacheableImagesClicked,

                OnShortcutsChanged,
                OnShowConnectionIntervalContext,

                MNPlatform.Inst.PlatformBehavior.IsCacheableFilesLocationChangeSupported,
                _OriUseInternalStorageForCacheableFiles = SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true),                
                OnCacheableFilesLocationChanged,

                OnExportSettingsButtonClicked,
                OnImportSettingsButtonClicked,
                ImportExportVisibilty != ImportExportSettingsVisibility.None,

                ShowLogLevels,

                OnDeleteGeocodedAddressesCacheClicked,

                OnShowConnectionTimeoutContext,

                OnDownloadCacheableImagesClicked,

                OnResetLocalCalendarClicked,

                OnBarcodeTestClicked,
                SessionManager.Instance.GeneralSetting.IsPINLoginAllowed || SessionManager.Instance.LoginConfiguration.IsO365Auth,
                OnPinSetupClicked
                );

            // Applies the initial enable/disable state of the configure buttons, focus options and
            // test button to match the loaded mode.
            OnBarcodeModeChanged(barcodeSettings.SelectedRadioButtonIndex, _BarcodeSettings.IsNfcEnabled || _BarcodeSettings.IsRFIDEnabled);

            // init=true builds the list from the monitor's current interval and sets both the
            // interval and timeout baselines.
            SetConnectionMonitoringList(_IsConnectionModeAutoOnlineOfflineSet, true);

            _IsCalendarIntegrationEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("CalendarIntegrationEnabled");
            _View.CalendarIntegrationEnabled = _IsCalendarIntegrationEnabled;

            // The stored level is 1-based; for example the default 4 selects view index 3 in the
            // upper-cased list of enum names.
            _OriLogLevelIndex = SessionManager.Instance.AppDataBaseManager.LoadSettingInt("LogLevel", 4);
            _View.SetLogLevelListAndIndex(StringHelper.GetEnumValues(MNLogLevel.Info).Select(s => s.ToUpper()).ToList(), _OriLogLevelIndex - 1);

            // A PIN counts as set if the regular PIN exists. When PIN login is not allowed, an
            // O365 PIN also counts.
            _PinProvided = !String.IsNullOrEmpty(SessionManager.Instance.LoginConfiguration.PIN) 
                || (!SessionManager.Instance.GeneralSetting.IsPINLoginAllowed && !String.IsNullOrEmpty(SessionManager.Instance.LoginConfiguration.O365PIN));
            UpdatePinLabel();

            // Assigned last; nothing in the constructor closes the dialog.
            _CloseAction = closeAction;
        }

        /// <summary>
        /// Toggles between resetting and setting the PIN. Reset happens at once; setup is
        /// asynchronous, and the flag and label change only if SetPin reports success.
        /// </summary>
        private void OnPinSetupClicked()
        {
            if (_PinProvided)
            {
                PinSetHandler.ResetPIN();
                _PinProvided = !_PinProvided;
                UpdatePinLabel();
            }
            else
            {
                PinSetHandler.SetPin(this, (bool success) => {
                    if (success)
                    {
                        _PinProvided = !_PinProvided;
                        UpdatePinLabel();
                    }
                });
            }
        }

        private void UpdatePinLabel()
        {
            _View.SetPinSetupButtonLabel(_PinProvided ?  Strings.PIN_RESET : Strings.PIN_SETUP);
        }

        /// <summary>
        /// Builds one radio entry per available non-NFC/RFID reader handler, in handler-list order,
        /// so radio indices equal handler-list indices everywhere else. If no handler maps to the
        /// mode, selectedIndex stays null.
        /// </summary>
        private static IList<BarcodeModeRadioButtonInfo> CollectBarcodeModeRadioButtonInfos(BarcodeScannerMode mode, out int? selectedIndex)
        {
            selectedIndex = null;

            List<BarcodeModeRadioButtonInfo> list = new List<BarcodeModeRadioButtonInfo>();
            IList<IBarcodeReaderHandler> evanablelist = BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers();

            for (int i = 0; i < evanablelist.Count; i++)
            {
                IBarcodeReaderHandler readerHandler = evanablelist[i];

                BarcodeModeRadioButtonInfo barcodeModeRadioButtonInfo = new BarcodeModeRadioButtonInfo();
                barcodeModeRadioButtonInfo.IsVisible = true;
                barcodeModeRadioButtonInfo.IsConfigurable = readerHandler.IsConfigurable;
                barcodeModeRadioButtonInfo.Title = readerHandler.SettingsTitle;
                list.Add(barcodeModeRadioButtonInfo);

                // Only the entry matching the stored mode is selected. Its configure button is
                // enabled only if the handler is configurable. If several handlers mapped to the
                // same mode, the last one would win.
                if (mode == BarcodeHelper.GetScannerModeByReaderHandler(readerHandler))
                {
                    selectedIndex = i;
                    if (barcodeModeRadioButtonInfo.IsConfigurable)
                    {
                        barcodeModeRadioButtonInfo.IsConfigurationEnabled = true;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Copies the five relevant fields of the current BarcodeSettingsManager settings into a
        /// new MNBarcodeSettings. It is used for the opening snapshot and again by OnCloseClicked
        /// to reinit from what is persisted.
        /// </summary>
        private MNBarcodeSettings ReadBarcodeSettings()
        {
            var sett = new MNBarcodeSettings();
            sett.BarcodeScannerMode = BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode;
            sett.FocusBehavior = BarcodeSettingsManager.Instance.Settings.FocusBehavior;
            sett.IsNfcEnabled = BarcodeSettingsManager.Instance.Settings.IsNfcEnabled;
            sett.IsRFIDEnabled = BarcodeSettingsManager.Instance.Settings.IsRFIDEnabled;
            sett.RFIDSettings = BarcodeSettingsManager.Instance.Settings.RFIDSettings;
            return sett;
        }

        /// <summary>
        /// Maps the server-side BackgroundSyncClientType onto what the view may edit: the *Enabled
        /// flags control editability, BackgroundSyncOn is the state. It also records the originals
        /// used by SaveSettings.
        /// </summary>
        private ConnectionSettingParam CreateConnectionSettings()
        {
            ConnectionSettingParam connectionSettings = new ConnectionSettingParam();
            connectionSettings.ChangeLogCleanUpInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("ChangeLogCleanUpInterval", 10);

            switch (SessionManager.Instance.GeneralSetting.BackgroundSyncClientType)
            {
                // Sync is forced on by auto online/offline: the switch is locked on, but the
                // interval stays user-editable from the per-login setting (default 5).
                case BackgroundSyncClientType.OnByAutoOnlineOffline:
                    connectionSettings.BackgroundSyncEnabled = false;
                    connectionSettings.BackgroundSyncOn = true;
                    connectionSettings.BackgroundSyncIntervalEnabled = true;
                    connectionSettings.BackgroundSyncInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
                    break;

                // Fully client-controlled: both switch and interval are editable and loaded from
                // per-login settings.
                case BackgroundSyncClientType.ByClient:
                    connectionSettings.BackgroundSyncEnabled = true;
                    connectionSettings.BackgroundSyncIntervalEnabled = true;
                    connectionSettings.BackgroundSyncOn = SessionManager.Instance.SettingsByLogin.LoadSettingBool("BGSyncEnabled", false);
                    connectionSettings.BackgroundSyncInterval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
                    break;

                // Forced on with the server's interval; nothing is editable.
                case BackgroundSyncClientType.On:
                    connectionSettings.BackgroundSyncEnabled = false;
                    connectionSettings.BackgroundSyncIntervalEnabled = false;
                    connectionSettings.BackgroundSyncOn = true;
                    connectionSettings.BackgroundSyncInterval = SessionManager.Instance.GeneralSetting.BackgroundSyncronizationInterval;
                    break;

                // Forced off with interval 0; nothing is editable.
                case BackgroundSyncClientType.Off:
                    connectionSettings.BackgroundSyncEnabled = false;
                    connectionSettings.BackgroundSyncIntervalEnabled = false;
                    connectionSettings.BackgroundSyncOn = false;
                    connectionSettings.BackgroundSyncInterval = 0;
                    break;
            }

            // The current mode comes from the connection manager, while whether the user may
            // change it comes from the general settings.
            connectionSettings.AutoOnlineOfflineOn = ConnectionStateManager.Inst.IsAutoOnlineOfflineMode;
            connectionSettings.AutoOnlineOfflineEnabled = SessionManager.Instance.GeneralSetting.IsConnectionModeSetByClient;
            connectionSettings.ConnectionStateEnabled = SessionManager.Instance.GeneralSetting.IsConnectionStateMonitoringSetByClient;
            // Timeout selection is editable unless the add-on already sets the connection check
            // timeout.
            connectionSettings.ConnectionTimeoutEnabled = !SessionManager.Instance.AddonVersionHelper.IsConnectionCheckTimeoutSetByAddon;

            // These originals must reflect the values shown, including forced ones, so an
            // untouched dialog produces no BG sync change in SaveSettings.
            _OriBGSyncEnabled = connectionSettings.BackgroundSyncOn;
            _OriBGSyncInterval = connectionSettings.BackgroundSyncInterval;
            _OriChangeLogCleanUpInterval = connectionSettings.ChangeLogCleanUpInterval;
            _IsConnectionModeAutoOnlineOfflineSet = connectionSettings.AutoOnlineOfflineOn;
            return connectionSettings;
        }

        /// <summary>
        /// Formats each timeout as "&lt;value&gt; &lt;secs text&gt;". SetConnectionMonitoringList
        /// looks up the current timeout with the same format, so both must stay identical.
        /// </summary>
        public static List<string> GetTimeoutIntervalText()
        {
            var list = new List<string>();

            foreach (var timeInt in ConnectionStateMonitor.TIMEOUT_INTERVALS)
            {
                list.Add(timeInt + " " + Strings.TEXT_SECS);
            }

            return list;
        }

        #endregion

        #region Button export app data clicked

        /// <summary>
        /// Starts the export in the exporter, which takes the file helper, the sync-page flag, the
        /// button rect for positioning and the configuration name.
        /// </summary>
        private void OnExportAppDataButtonClicked(MNRect buttonRect)
        {
            new AppDataExporter(SessionManager.Instance.FileHelper, _IsSynchronizationPageOpen).StartExport(_View, buttonRect, SessionManager.Instance.LoginConfiguration.ConfigurationName);
        }
        #endregion

        #region UI Handler
        /// <summary>
        /// Clears the remembered "don't ask again" choices only after a yes.
        /// </summary>
        private void OnResetDialogClicked(object owner)
        {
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
        /// After a yes, the deletion runs in background work. Any exception reaches the finish
        /// callback and is shown there.
        /// </summary>
        private void OnDeleteCacheableImagesClicked(object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.QUESTION_DELETE_CACHEABLE_FILES,
                (yes) =>
                {
                    if (yes)
                    {
                        // DeleteFiles is called with true; the progress message is set first so
                        // the wait text shows while deleting.
                        BackgroundWorkHelper.BackgroundWorkStarter.Start(
                            _View,
                            (p) =>
                            {
                                p.ProgressMessage = Strings.PLEASE_WAIT;
                                SessionManager.Instance.CacheableFileDownloader.DeleteFiles(true);
                            },
                            (ex) =>
                            {

                                if (ex != null)
                                {
                                    ErrorHelper.ShowError(ex, null);
                                }
                            });
                    }
                }, owner);
        }

        /// <summary>
        /// After confirmation, clears flow filters in background work. DeleteFlowFilterThreadFinish
        /// reports an exception rethrown by the worker.
        /// </summary>
        private void OnDeleteFlowFiltersClicked(object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.QUESTION_DELETE_FLOW_FILTERS,
                (yes) =>
                {
                    if (yes)
                    {
                        BackgroundWorkHelper.BackgroundWorkStarter.Start(
                            _View,
                            (p) =>
                            {
                                DeleteFlowFilterThreadStart(p, owner);
                            },
                            DeleteFlowFilterThreadFinish);
                    }
                }, owner);
        }

        /// <summary>
        /// Clears every stored flow filter value. Each item is blanked and timestamped, uploaded at
        /// once when its page is online and upload is possible, and then written back to the
        /// database one item at a time.
        /// </summary>
        private void DeleteFlowFilterThreadStart(IProgressView progress, object owner)
        {
            progress.ProgressMessage = Strings.PLEASE_WAIT;

            List<FlowFilterItem> flowFilterItems = new List<FlowFilterItem>();

            // Collect flow filter items
            bool anOfflinePageExists = false;
            // Only pages with a flow filter field and at least one stored item contribute items.
            foreach (var page in SessionManager.Instance.Configuration.Pages)
            {
                if (page.HasFlowFilterField)
                {
                    var items = SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name);

                    if (items.Count > 0)
                    {
                        // Remembers whether any contributing page is offline; once true it is
                        // never reset by later online pages.
                        if (!anOfflinePageExists)
                        {
                            anOfflinePageExists = page.IsOffline;
                        }

                        flowFilterItems.AddRange(items);
                    }
                }
            }

            // The warning is shown before clearing when an offline page had filters.
            if (anOfflinePageExists)
            {
                progress.ShowWarning(Strings.QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD, owner);
            }

            // Clear flow filters
            var canUpload = ConnectionStateManager.Inst.IsUploadPossible;

            // One UTC tick value is taken up front, so every cleared item gets the same
            // ModifiedTime.
            long uploadedTicks = DateTime.Now.ToUniversalTime().Ticks;
            foreach (var flowFilterItem in flowFilterItems)
            {
                flowFilterItem.RealValue = string.Empty;
                flowFilterItem.VisibleValue = string.Empty;
                flowFilterItem.ModifiedTime = uploadedTicks;

                // Offline pages, and all pages after upload became impossible, skip the upload and
                // keep the timestamp.
                if (!SessionManager.Instance.Configuration.GetPageByName(flowFilterItem.PageName).IsOffline && canUpload)
                {
                  try
                    {
                        SessionManager.Instance.ServerCaller.UploadFlowFilterItem(flowFilterItem.PageName, flowFilterItem.FieldName, flowFilterItem.RealValue, flowFilterItem.VisibleValue);
                        // After a successful upload the timestamp is cleared to null, so only
                        // items that were not uploaded here keep a ModifiedTime.
                        flowFilterItem.ModifiedTime = null;
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        // A disconnect shows the message and sets canUpload false. Remaining items
                        // are then only saved locally instead of failing the whole run.
                        if (WebService.Caller.AldeLinServiceCaller.IsDisconnectedException(ex))
                        {
                            progress.Show(Strings.ERROR_TITLE, ex.Message);
                            canUpload = false;
                        }
                        else
                        {
                            // Any other error aborts the loop. Items already processed stay saved;
                            // later ones are not cleared.
                            throw;
                        }
                    }
                }

                // Saved per item right after processing, so an abort leaves earlier items
                // persisted.
                SessionManager.Instance.DatabaseManager.UpdateFlowFilters(new List<FlowFilterItem> { flowFilterItem });
            }
        }

        /// <summary>
        /// Completion callback of the flow filter deletion: it logs any exception and shows its
        /// message as a warning; success shows nothing.
        /// </summary>
        private void DeleteFlowFilterThreadFinish(Exception ex)
        {
            if (ex != null)
            {
                Trace.LogError(ex);
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.Message, null, this);
            }
        }

        //Show printer setup Action
        private void OnConfigurePrinterButtonClicked(object owner)
        {
            // Opens the printer list as a full-height modal. Its "add printer" button opens a
            // nested printer settings dialog owned by the list controller, which is passed to the
            // settings controller as well.
            IPrinterListView printerListView = MNPlatform.Inst.ViewFactory.CreatePrinterListView();
            PrinterListController printerListController = new PrinterListController(printerListView);
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();

            buttons.Add(new ModalDialogButtonText(Strings.PRINT_ADD_PRINTER, null, (rect) =>
            {
                PrinterSettingsController printerSettingsController = new PrinterSettingsController(MNPlatform.Inst.ViewFactory.CreatePrinterSettingsView(), printerListController, null);
                MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(printerListController,
                    Strings.PRINT_PRINTER_SETTINGS, printerSettingsController, printerSettingsController.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
                return false;
            }));
            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Close));

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this,
                Strings.PRINT_PRINTERS, printerListController, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// Runs when the shortcuts switch changes. The question appears only when shortcuts are
        /// turned on while the selected mode is character mode with valid keyboard settings and the
        /// key-event reader has an empty prefix list.
        /// </summary>
        private void OnShortcutsChanged()
        {
            if (_View.ShortcutsEnabled &&
                GetCurrentBarcodeSettings().BarcodeScannerMode == BarcodeScannerMode.CharacterMode &&
                BarcodeManager.GetBarcodeReaderHandlerKeyboard().IsSettingsValid &&
                BarcodeManager.GetBarcodeReaderHandlerWithKeyEventPrefix().Prefix.Count == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.SETTINGS_BARCODE_CHARACTER_MODE_RESET,
                    yes =>
                    {
                        if (yes)
                        {
                            // true makes SaveBarcodeSettings clear the stored prefix/postfix when
                            // the persisted mode is character or serial. The manager is then
                            // deinitialized and shortcuts stay on.
                            SaveBarcodeSettings(GetCurrentBarcodeSettings(), true);
                            BarcodeHelper.DeinitializeBarcodeManager();
                            _View.ShortcutsEnabled = true;
                        }
                        else
                        {
                            // Declining reverts the switch, so shortcuts and that character-mode
                            // setup are never both left on.
                            _View.ShortcutsEnabled = false;
                        }
                    }, this);
            }
        }

        /// <summary>
        /// Rebuilds the interval list for the new auto online/offline state while keeping the
        /// chosen interval where possible.
        /// </summary>
        private void OnAutoOnlineOfflineChanged(bool enabled)
        {
            SetConnectionMonitoringList(enabled, false);
        }

        /// <summary>
        /// The stored flag is true for internal storage, so !flag is "currently external". If the
        /// request equals the current state, there is nothing to move.
        /// </summary>
        private void OnCacheableFilesLocationChanged(bool useExternal)
        {
            if (useExternal == !SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true))
            {
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                Strings.LOG_OUT_MESSAGE_TITLE, Strings.QUESTION_MOVE_CACHEABLE_FILES,
                result =>
                {
                    if (result)
                    {
                        // The card images directory is created on the SD card first if missing,
                        // for both directions.
                        var cardImagesDir = SessionManager.Instance.FileHelper.GetCardImagesDir();
                        CreateCardImagesDirOnSDCard(cardImagesDir);
                        // Moving to external: the setting and the platform flag are switched
                        // before moving, and Index.xml is left out of the move.
                        if (useExternal)
                        {
                            SessionManager.Instance.SettingsByLogin.SaveSetting("CacheableImagesLocation", !useExternal);
                            MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = useExternal;
                            foreach (var file in MNPlatform.Inst.SystemFileHelper.GetFiles(cardImagesDir, "*.*"))
                            {
                                if (file != "Index.xml")
                                {
                                    var moveFrom = MNPlatform.Inst.SystemFileHelper.CombinePath(cardImagesDir, file);
                                    MNPlatform.Inst.SystemFileHelper.MoveFile(moveFrom, moveFrom, true, false);
                                }
                            }
                        }
                        else
                        {
                            // Moving back to internal: files are moved first, and only then are
                            // the setting and platform flag switched.
                            foreach (var file in MNPlatform.Inst.SystemFileHelper.GetFiles(cardImagesDir, "*", true))
                            {
                                var moveFrom = MNPlatform.Inst.SystemFileHelper.CombinePath(cardImagesDir, file);
                                MNPlatform.Inst.SystemFileHelper.MoveFile(moveFrom, moveFrom, true, true);
                            }

                            SessionManager.Instance.SettingsByLogin.SaveSetting("CacheableImagesLocation", !useExternal);
                            MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = useExternal;
                        }
                    }
                    else
                    {
                        // Declining restores the switch. The view property means internal, so
                        // requesting external (true) sets internal back to true.
                        _View.CacheableFilesLocationInternal = useExternal;
                    }
                });
        }

        /// <summary>
        /// Does nothing when the directory already exists as checked with the second argument true;
        /// otherwise creates it under the SD card folder.
        /// </summary>
        private static void CreateCardImagesDirOnSDCard(string cardImagesDir)
        {
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(cardImagesDir, true))
            {
                return;
            }

            var path = MNPlatform.Inst.SystemFileHelper.CombinePath(MNPlatform.Inst.SystemFileHelper.GetSDCardFolder(), cardImagesDir);
            MNPlatform.Inst.SystemFileHelper.CreateDirectory(path);
        }

        /// <summary>
        /// The export target is chosen by ImportExportVisibilty: none does nothing, a single target
        /// starts directly, and Both shows a menu whose keys are the option texts.
        /// </summary>
        private void OnExportSettingsButtonClicked(MNRect buttonRect)
        {
            // Any key other than the server text, including string.Empty, means file export. Only
            // the server export gets ExportFinish as its callback with the written file path.
            Action<string> startExport = (k) =>
            {
                if (k == Resources.Strings.Strings.APPSETTINGS_SAVE_TO_SERVER)
                {
                    new DeviceSettingsHelper().StartExport(this, SessionManager.Instance.LoginConfiguration, buttonRect, true, (filePath) =>
                        {
                            ExportFinish(filePath);
                        });
                }
                else
                {
                    new DeviceSettingsHelper().StartExport(this, SessionManager.Instance.LoginConfiguration, buttonRect, false, null);
                }
            };

            // Both the menu and the direct cases funnel into startExport, so the key text decides
            // the target.
            switch (ImportExportVisibilty)
            {
                case ImportExportSettingsVisibility.None:
                    break;
                case ImportExportSettingsVisibility.File:
                    startExport(string.Empty);
                    break;
                case ImportExportSettingsVisibility.Server:
                    startExport(Resources.Strings.Strings.APPSETTINGS_SAVE_TO_SERVER);
                    break;
                case ImportExportSettingsVisibility.Both:
                    var optionList = new List<MNMenuItem>();
                    optionList.Add(new MNMenuItem(Resources.Strings.Strings.APPSETTINGS_SAVE_TO_FILE, Resources.Strings.Strings.APPSETTINGS_SAVE_TO_FILE));
                    optionList.Add(new MNMenuItem(Resources.Strings.Strings.APPSETTINGS_SAVE_TO_SERVER, Resources.Strings.Strings.APPSETTINGS_SAVE_TO_SERVER));
                    MNPlatform.Inst.ModalMenuHandler.Show(optionList, startExport, this, buttonRect);
                    break;
            }
        }

        /// <summary>
        /// Uploads an exported settings file in background work; errors are logged and shown in the
        /// completion callback.
        /// </summary>
        private void ExportFinish(string filePath)
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(
                   this._View,
                   (p) =>
                   {
                       p.ProgressMessage = Strings.PLEASE_WAIT;

                       // Uploads only in Online mode. Any other mode just records
                       // AppSettingsNeedUpload so the upload can happen later.
                       if (ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Online)
                       {
                           string appSettingsBase64 = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(filePath);
                           string appSettingsHash = SessionManager.Instance.ServerCaller.UploadAppSettings(appSettingsBase64);

                           // With a non-empty hash, the server hash and the approved hash are both
                           // set to the uploaded one, and the file is moved to the server XML
                           // location. An empty hash saves nothing.
                           if (!string.IsNullOrEmpty(appSettingsHash))
                           {
                               SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashServer", appSettingsHash);
                               SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashApproved", appSettingsHash);
                               DeviceSettingsHelper.MoveFileToServerXML(SessionManager.Instance.LoginConfiguration, filePath);
                           }
                       }
                       else
                       {
                           SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsNeedUpload", true);
                       }
                   },
                    delegate(Exception ex)
                    {
                        if (ex != null)
                        {
                            Trace.LogError(ex);
                            MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
                        }
                    });
        }
        /// <summary>
        /// Mirrors the export handler. The server option goes through
        /// StartImportAppSettingsFromServer; the file option starts the file import directly.
        /// </summary>
        private void OnImportSettingsButtonClicked(MNRect buttonRect)
        {
            // As in export, every key other than the server text, including string.Empty, selects
            // the file import.
            Action<string> startExport = (k) =>
            {
                if (k == Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_SERVER)
                {
                    StartImportAppSettingsFromServer();
                }
                else
                {
                    new DeviceSettingsHelper().StartImport(this, SessionManager.Instance.LoginConfiguration
                        , true, true, buttonRect);
                }

            };

            switch (ImportExportVisibilty)
            {
                case ImportExportSettingsVisibility.None:
                    break;
                case ImportExportSettingsVisibility.File:
                    startExport(string.Empty);
                    break;
                case ImportExportSettingsVisibility.Server:
                    startExport(Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_SERVER);
                    break;
                case ImportExportSettingsVisibility.Both:
                    var optionList = new List<MNMenuItem>();
                    optionList.Add(new MNMenuItem(Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_FILE, Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_FILE));
                    optionList.Add(new MNMenuItem(Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_SERVER, Resources.Strings.Strings.APPSETTINGS_LOAD_FROM_SERVER));
                    MNPlatform.Inst.ModalMenuHandler.Show(optionList, startExport, this, buttonRect);
                    break;
            }
        }

        /// <summary>
        /// Gets the server settings hash in background work, then starts the server import in the
        /// completion callback, so the import begins only after the hash has been stored without
        /// error.
        /// </summary>
        private void StartImportAppSettingsFromServer()
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(
                    this._View,
                    (p) =>
                    {
                        p.ProgressMessage = Strings.PLEASE_WAIT;
                        string appSettingsHashServer;

                        if (ConnectionStateManager.Inst.IsUploadPossible)//Online or Manual Online
                        {
                            string fileName = DeviceSettingsHelper.GetServerFilePath(SessionManager.Instance.LoginConfiguration);
                            appSettingsHashServer = SessionManager.Instance.ServerCaller.DownloadAppSettings(fileName);
                            SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashServer", appSettingsHashServer);
                        }
                        else//Offline, Manual Offline or Status Unknown
                        {
                            appSettingsHashServer = SessionManager.Instance.SettingsByLogin.LoadSetting("AppSettingsHashServer");
                        }

                        // Whatever hash was downloaded or previously stored is marked approved
                        // before the import starts. When offline this is the last known server
                        // hash.
                        SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashApproved", appSettingsHashServer);
                    },
                    delegate(Exception ex)
                    {
                        if (ex != null)
                        {
                            Trace.LogError(ex);
                            MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
                        }
                        else
                        {
                            // Runs only when the worker finished without an exception.
                            new DeviceSettingsHelper().StartImportFromServer(this, SessionManager.Instance.LoginConfiguration, null, false);
                        }

                    });
        }


        /// <summary>
        /// Builds the connection monitoring interval list and selects the current interval. When
        /// auto online/offline is off the list starts with "never"; when on it does not. The view
        /// index therefore shifts by one between the two layouts.
        /// </summary>
        private void SetConnectionMonitoringList(bool enabled, bool init)
        {
            List<string> intervalTexts = new List<string>();

            int currentInterval = 0;
            
            // On a toggle, the view still shows the list built for the opposite setting, so the
            // old index is read with the old offset.
            if (!init)
            {
                // Turning auto on while "never" was selected picks 10 seconds. The result selects
                // an entry only if 10 is in INTERVALS; otherwise selectedIndex stays 0.
                if (enabled && _View.ConnectionMonitoringIntervalIndex == 0)
                {
                    currentInterval = 10;
                }
                else
                {
                    // For example, turning auto on with old index 2 (list with "never") reads
                    // INTERVALS[1]. Turning it off with old index 2 (list without "never") reads
                    // INTERVALS[2].
                    currentInterval = ConnectionStateMonitor.INTERVALS[_View.ConnectionMonitoringIntervalIndex - (enabled ? 1 : 0)];
                }
            }
            else
            {
                // At init the monitor's live interval is used; 0 leaves selectedIndex at 0, which
                // is "never" when that entry is present.
                currentInterval = ConnectionStateMonitor.Instance.IntervalSec;
            }
   

            int selectedIndex = 0;

            // "Never" is offered only while auto online/offline is off, and the flag records that
            // for SaveSettings' index mapping.
            if (!enabled)
            {
                _IsNeverConnMonitoringOptionVisible = true;
                intervalTexts.Add(Strings.CONN_MONITORING_INTERVAL_NEVER);
            }
            else
            {
                _IsNeverConnMonitoringOptionVisible = false;
            }

            for (int i = 0; i < ConnectionStateMonitor.INTERVALS.Length; i++)
            {
                intervalTexts.Add(ConnectionStateMonitor.INTERVALS[i] + " " + Strings.TEXT_SECS);

                // Interval 0 never matches, which keeps it on index 0. The +1 accounts for the
                // leading "never" entry.
                if (currentInterval > 0 && currentInterval == ConnectionStateMonitor.INTERVALS[i])
                {
                    selectedIndex = i + (!enabled ? 1 : 0);
                }
            }

            // At init the baseline equals the selection. On a toggle, the baseline is shifted
            // instead of recomputed, so an untouched interval still compares equal in
            // SaveSettings. For example, baseline 2 with "never" becomes 1 without it, matching
            // the new selection.
            if (init)
            {
                _ConnMonitoringIntervalSelectedIndex = selectedIndex;
            }
            else if (enabled)
            {
                // If the baseline was 0 ("never"), it becomes -1 here. The new selection then
                // always differs and the interval is saved.
                _ConnMonitoringIntervalSelectedIndex--;
            }
            else
            {
                _ConnMonitoringIntervalSelectedIndex++;
            }


            _View.SetConnMonitoringListAndIndex(intervalTexts, selectedIndex);

            if (init)
            {

                // The timeout list and its baseline are set only once, at init; toggling auto mode
                // does not affect timeouts.
                var timeoutIntervalTexts = GetTimeoutIntervalText();

                var currentTimout = ConnectionStateMonitor.Instance.TimeoutSec;
                // The live timeout is found by its display text, so the result is -1 when it is
                // not one of TIMEOUT_INTERVALS.
                _ConnMonitoringIntervalTimeoutIndex = timeoutIntervalTexts.IndexOf(currentTimout + " " + Strings.TEXT_SECS);
                _View.SetConnMonitoringTimeoutListAndIndex(timeoutIntervalTexts, _ConnMonitoringIntervalTimeoutIndex);
            }
        }

        /// <summary>
        /// Keeps the view consistent with the selected reader. Only the selected index gets its
        /// configure button enabled; focus options and the test button depend on the mode and on
        /// NFC/RFID.
        /// </summary>
        public void OnBarcodeModeChanged(int? selectedIndex, bool isNfcOrRFIDTurnedOn)
        {
            var evanablelist = BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers();

            for (int i = 0; i < evanablelist.Count; i++)
            {
                _View.SetBarcodeModeConfigurationEnabled(i, i == selectedIndex);
            }

            // With no reader selected and NFC/RFID off there is nothing to scan with, so testing
            // and focus behaviour are disabled and the test handler is set to Off.
            if (!selectedIndex.HasValue && !isNfcOrRFIDTurnedOn)
            {
                _View.EnableBarcodTestButton(false);
                EnableFocusBehaviors(false);
                _BarcodeTestHandler.ScannerMode = BarcodeScannerMode.Off;
                return;
            }

            var currentSettings = GetCurrentBarcodeSettings();
            // Camera scanning alone needs no focus behaviour, so it is forced to Off and locked.
            // With NFC or RFID on, focus options stay available even in camera mode.
            var focusNotNeeded = currentSettings.BarcodeScannerMode == BarcodeScannerMode.Camera && !isNfcOrRFIDTurnedOn;
            _BarcodeTestHandler.ScannerMode = currentSettings.BarcodeScannerMode;
            if (focusNotNeeded)
            {
                _View.SetFocusBehavior(BarcodeFocusBehavior.Off);
            }
            EnableFocusBehaviors(!focusNotNeeded);

            // The test button is enabled only for a selected handler that reports itself testable;
            // NFC/RFID alone never enables it.
            _View.EnableBarcodTestButton(selectedIndex.HasValue && BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers()[selectedIndex.Value].IsTestable);
        }

        private void EnableFocusBehaviors(bool enabled)
        {
            _View.EnableFocusBehavior(BarcodeFocusBehavior.Off, enabled);
            _View.EnableFocusBehavior(BarcodeFocusBehavior.NextFieldAfterScan, enabled);
            _View.EnableFocusBehavior(BarcodeFocusBehavior.SmartScanning, enabled);
        }

        /// <summary>
        /// Starts the OK flow as background work that returns an OnOkResult. An exception shows its
        /// message and leaves the dialog open; otherwise FinishOnOkClicked applies the result.
        /// </summary>
        public bool OnOkClicked()
        {
            Trace.LogInfo("[::] Settings Dialog: Ok");

            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(
                _View,
                p => this.OnOkThread(p),
                delegate(Exception ex, OnOkResult res)
                {
                    if (ex != null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
                    }
                    else
                    {
                        FinishOnOkClicked(res);
                    }
                });
            return false;//Because of the asnyc requirement, it always return false. The async thread will hide the message if needed.
        }

        /// <summary>
        /// Acts on the result in a fixed order. A restart exits through the close action and skips
        /// everything else. Otherwise the barcode radios may be reset, then logout or the close
        /// action is handled, then the dialog is hidden if CloseNeeded.
        /// </summary>
        private void FinishOnOkClicked(OnOkResult res)
        {
            if (res.RestartNeeded)
            {
                // The dialog's close action runs the exit after closing; the reader is
                // deinitialized first.
                _CloseAction(
                   () =>
                   {
                       BarcodeHelper.DeinitializeBarcodeManager();
                       MNPlatform.Inst.ExitApplication();
                   });
            }
            else
            {
                // Set only on validation error: the radios go back to the mode persisted when the
                // dialog opened, and the dialog stays open.
                if (res.ResetBarcodeSettingsNeeded)
                {
                    int? selectedIndex;

                    CollectBarcodeModeRadioButtonInfos(_BarcodeSettings.BarcodeScannerMode, out selectedIndex);
                    _View.SetBarcodeScannerMode(selectedIndex, _BarcodeSettings.IsNfcEnabled, _BarcodeSettings.IsRFIDEnabled);
                }

                // Logout takes priority over the close action; no reader reinit runs, and the
                // caller handles logout via LogoutNeeded.
                if (res.LogoutNeeded)
                {
                    LogoutNeeded = true;
                }
                else if (res.CloseCallNeeded)
                {
                    // A full reader reinit with the new settings after closing; this takes
                    // precedence over the NFC/RFID-only path.
                    if (res.ReInitBarcodeSettings)
                    {//Focus Behavior or ReInit Barcode Settings
                        _CloseAction(
                            () =>
                            {
                                BarcodeHelper.DeinitializeBarcodeManager();
                                BarcodeHelper.InitializeReaders(res.BarcodeSettingToSave, (ex, finished) => ErrorHelper.ShowError(ex, finished), () => { });
                            });
                    }
                    else if (res.ReInitOnlyNFCAndRFID)
                    {
                        // Used when the main reader settings were discarded. Only NFC, and then
                        // RFID in its completion callback, are initialized with the new flags and
                        // RFID mode.
                        _CloseAction(
                            () =>
                            {
                                BarcodeHelper.DeinitializeBarcodeManager();
                                BarcodeHelper.InitializeNFCScanner(res.BarcodeSettingToSave.IsNfcEnabled,
                                    (ex, finished) => ErrorHelper.ShowError(ex, finished),
                                    () => BarcodeHelper.InitializeRFIDScanner(res.BarcodeSettingToSave.IsRFIDEnabled,
                                        res.BarcodeSettingToSave.RFIDSettings.Mode,
                                        (ex, finished) => ErrorHelper.ShowError(ex, finished),
                                        () => { })
                                    );
                            });
                    }
                    else
                    {
                        // Something changed that needs the close action, but no reader work is
                        // required.
                        _CloseAction(null);
                    }
                }

                // ChangedSettings is not set on logout, so it stays as it was.
                if (res.CloseNeeded)
                {
                    if (!res.LogoutNeeded)
                    {
                        this.ChangedSettings = new ChangedSettings()
                        {
                            IsBgSyncEnabled = res.IsBgSyncEnabledNew
                        };
                    }

                    MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
                }
            }
        }

        /// <summary>
        /// Runs as background work. CheckSettings decides the outcome first, and an Error returns
        /// before anything is saved. Otherwise the method detects barcode changes, saves general
        /// settings, saves barcode settings if needed, and finally waits for certain readers to
        /// re-enable.
        /// </summary>
        private OnOkResult OnOkThread(IProgressView progressView)
        {
            var showInfoMsgAboutsettingsCharacterMode = false;

            progressView.ProgressMessage = Strings.PLEASE_WAIT;

            OnOkResult ret = new OnOkResult();
            var sett = GetCurrentBarcodeSettings();
            // The first argument is the mode from the view itself; questions are asked through
            // progressView and block until answered.
            var checkSettingsResult = CheckSettings(sett.BarcodeScannerMode, sett, progressView);

            switch (checkSettingsResult)
            {
                case ValidateAction.SaveAndRestartApp:
                    ret.RestartNeeded = true;
                    break;
                case ValidateAction.SaveAndDiscardBarcodeSettings:
                    ret.CloseCallNeeded = true;//If scanner setting (COM port, wedge settings are not valid) will be discarded
                    break;
                case ValidateAction.SaveAndLogout:
                    ret.LogoutNeeded = true;
                    break;
                case ValidateAction.Error:
                    ret.CloseNeeded = false;
                    ret.ResetBarcodeSettingsNeeded = true;
                    return ret;
            }

            // A focus-behaviour change alone still requires a full reader reinit on close.
            if (sett.FocusBehavior != _BarcodeSettings.FocusBehavior)
            {
                ret.BarcodeSettingToSave = sett;
                ret.ReInitBarcodeSettings = true;
                ret.CloseCallNeeded = true;
            }

            // Any change of mode, NFC, RFID, or RFID mode, or a reader reconfigured via its
            // dialog, triggers saving and a full reinit.
            if (sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode ||
                sett.IsNfcEnabled != _BarcodeSettings.IsNfcEnabled ||
                sett.IsRFIDEnabled != _BarcodeSettings.IsRFIDEnabled ||
                sett.RFIDSettings.Mode != _BarcodeSettings.RFIDSettings.Mode ||
                (_BarcodeManagerReinitNeeded))
            {
                // Prefix/postfix clearing in SaveBarcodeSettings is requested only for a mode
                // change on WinCE.
                showInfoMsgAboutsettingsCharacterMode = sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode && MNPlatform.Inst.PlatformType == MNPlatformType.WinCE;
                ret.BarcodeSettingToSave = sett;
                ret.ReInitBarcodeSettings = true;
                ret.CloseCallNeeded = true;
            }

            // Runs before the barcode save; a true result means a shortcut or cache-location
            // change, which also needs the close action.
            var settingsSaved = SaveSettings(out var isBackSyncEnabledNew);

            if (settingsSaved)
            {
                ret.CloseCallNeeded = true;
            }

            // Null unless one of the checks above found a barcode change.
            MNBarcodeSettings barcodeSettingsToSave = ret.BarcodeSettingToSave;
            ret.IsBgSyncEnabledNew = isBackSyncEnabledNew;
            if (barcodeSettingsToSave != null)
            {
                SaveBarcodeSettings(barcodeSettingsToSave, showInfoMsgAboutsettingsCharacterMode);
            }

            // The discard case overrides the reinit choice: ReInitBarcodeSettings must be cleared,
            // because FinishOnOkClicked tests it before ReInitOnlyNFCAndRFID.
            if (checkSettingsResult == ValidateAction.SaveAndDiscardBarcodeSettings)
            {
                ret.ReInitOnlyNFCAndRFID = true;
                ret.BarcodeSettingToSave = sett;
                // Example: serial mode with invalid settings, confirmed, and the mode changed. The
                // settings are still saved above, but only NFC/RFID are reinitialized after
                // closing.
                ret.ReInitBarcodeSettings = false;
                return ret;
            }

            // From here on the persisted settings may already be the new ones. The following
            // checks need both the view and the persisted mode to match the running reader's type.
            if (BarcodeManager.IsReaderInitialized)
            {
                // Character mode that stayed character mode with a keyboard-based reader only
                // needs a reset of the keyboard reader.
                if (sett.BarcodeScannerMode == BarcodeScannerMode.CharacterMode
                    && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode
                    && BarcodeManager.Reader is BarcodeReaderKeyboardBase)
                {
                    BarcodeManager.KeyboardReaderInstance.Reset();
                }

                // For serial, SocketMobile and device-specific readers that stay in the same mode,
                // the reader is re-enabled asynchronously and the worker blocks on this event
                // until the callback fires.
                var readyEvent = new System.Threading.ManualResetEvent(false);
                Exception exc = null;

                bool setAsyncNeeded = false;
                if (sett.BarcodeScannerMode == BarcodeScannerMode.Serial && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.Serial && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.Serial)
                {
                    setAsyncNeeded = true;
                    BarcodeManager.Reader.SetEnabledToTrueAsync(ex =>
                    {
                        exc = ex;
                        readyEvent.Set();
                    });
                }
                else if (sett.BarcodeScannerMode == BarcodeScannerMode.SocketMobile && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.SocketMobile && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.SocketMobile)
                {
                    setAsyncNeeded = true;
                    BarcodeManager.Reader.SetEnabledToTrueAsync(ex =>
                    {
                        exc = ex;
                        readyEvent.Set();
                    });
                }
                else if (sett.BarcodeScannerMode == BarcodeScannerMode.DeviceSpecific && BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.DeviceSpecific && BarcodeManager.ReaderHandler.Type == BarcodeReaderType.DeviceSpecific)
                {
                    setAsyncNeeded = true;
                    BarcodeManager.Reader.SetEnabledToTrueAsync(ex =>
                    {
                        exc = ex;
                        readyEvent.Set();
                    });
                }

                // Without one of the three cases nothing was started, so waiting would block
                // forever; the flag guards the wait.
                if (setAsyncNeeded)
                {
                    readyEvent.WaitOne();

                    if (exc != null)
                    {
                        // Rethrown on the worker, so the completion callback in OnOkClicked shows
                        // it and the dialog stays open.
                        throw exc;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns Save unless a rule applies. Number errors and declined questions give Error;
        /// confirmed questions give restart, discard or logout. Restart outranks logout, and logout
        /// outranks discard or plain save.
        /// </summary>
        private ValidateAction CheckSettings(BarcodeScannerMode barcodeMode, MNBarcodeSettings sett, IProgressView progressView)
        {
            var ret = ValidateAction.Save;
            bool isLogoutNeeded = false;

            try
            {
                // The BG sync interval is checked only while sync is enabled; the cleanup interval
                // always must parse to at least 1.
                if ((_View.BGSyncEnabled && Int32.Parse(_View.BGSyncInterval) < 1)
                    || Int32.Parse(_View.ChangeLogCleanUpInterval) < 1)
                {
                    return ValidateAction.Error;
                }
            }
            catch (FormatException)
            {//hungarian decimals
                progressView.Show(Strings.ERROR_TITLE, Strings.FORMAT_ERROR);
                return ValidateAction.Error;
            }
            catch (Exception ex)
            {
                progressView.Show(Strings.ERROR_TITLE, ex.Message);
                return ValidateAction.Error;
            }

            // Toggling auto online/offline needs a new login; declining cancels the whole OK.
            if (_View.IsConnectionModeAutoOnlineOfflineSet != _IsConnectionModeAutoOnlineOfflineSet)
            {
                if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.AUTO_ONLINE_OFFLINE_LOGIN_NEEDED, this))
                {
                    return ValidateAction.Error;
                }
                else
                {
                    isLogoutNeeded = true;
                }
            }

            // Modes without a case here, such as SocketMobile, need no extra check and keep the
            // result so far.
            switch (barcodeMode)
            {
                case BarcodeScannerMode.Off:
                    // On WinCE, switching to Off, device-specific or camera mode requires an app
                    // restart after confirmation.
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE &&
                        sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;

                case BarcodeScannerMode.DeviceSpecific:
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE &&
                        sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;

                // Character mode without valid keyboard settings can still be saved, but the
                // reader settings are discarded.
                case BarcodeScannerMode.CharacterMode:
                    if (sett.BarcodeScannerMode == BarcodeScannerMode.CharacterMode &&
                        !BarcodeManager.GetBarcodeReaderHandlerKeyboard().IsSettingsValid)
                    {

                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_CHARACTER_MODE_NOT_CONFIGURED_QUESTION, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndDiscardBarcodeSettings;
                    }
                    break;

                case BarcodeScannerMode.Camera:
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinCE &&
                        sett.BarcodeScannerMode != _BarcodeSettings.BarcodeScannerMode)
                    {
                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_RESTART_NEEDED, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndRestartApp;
                    }
                    break;

                // Same rule as character mode, for serial readers with invalid port settings.
                case BarcodeScannerMode.Serial:
                    if (sett.BarcodeScannerMode == BarcodeScannerMode.Serial &&
                        !(BarcodeManager.GetBarcodeReaderHandlerSerial().IsSettingsValid))
                    {

                        if (!progressView.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.BARCODE_SERIAL_MODE_NOT_CONFIGURED_QUESTION, this))
                        {
                            return ValidateAction.Error;
                        }
                        ret = ValidateAction.SaveAndDiscardBarcodeSettings;
                    }
                    break;
            }

            // Example: the auto mode is toggled and serial settings are invalid, both confirmed.
            // The result is SaveAndLogout, so OnOkThread does not take the NFC/RFID-only path.
            if (isLogoutNeeded && ret != ValidateAction.SaveAndRestartApp)
            {
                return ValidateAction.SaveAndLogout;
            }
            return ret;
        }

        /// <summary>
        /// Returns the IsSettingsValid of the first available non-NFC/RFID handler mapped to the
        /// mode. Off, or any mode with no handler, gives false.
        /// </summary>
        private static bool IsBarcodingSettingsValid(BarcodeScannerMode barcodeMode)
        {
            var evanablelist = BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers();
            for (int i = 0; i < evanablelist.Count; i++)
            {
                IBarcodeReaderHandler rh = evanablelist[i];
                if (BarcodeHelper.GetScannerModeByReaderHandler(rh) == barcodeMode)
                {
                    return rh.IsSettingsValid;
                }
            }
            return false;
        }


        /// <summary>
        /// Cancelling after a reader configuration left the manager uninitialized reinitializes
        /// readers from the persisted settings. Closing is always allowed.
        /// </summary>
        public bool OnCloseClicked()
        {
            if (this._BarcodeManagerReinitNeeded && !BarcodeManager.IsInitialized)
            {
                BarcodeHelper.InitializeReaders(this.ReadBarcodeSettings(), (ex, finished) => ErrorHelper.ShowError(ex, finished), () => { }, true);
            }
            return true;
        }

        /// <summary>
        /// The prefix/postfix check looks at the persisted mode before it is overwritten. All
        /// handlers save their configured settings before the new settings object replaces the
        /// manager's and is persisted.
        /// </summary>
        private static void SaveBarcodeSettings(MNBarcodeSettings sett, bool clearPrefixPostfixIfNeeded)
        {
            if (clearPrefixPostfixIfNeeded)
            {
                if (BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode ||
                    BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.Serial)
                {
                    BarcodeManager.GetBarcodeReaderHandlerWithPrefix().ClearPrefixPostFix(SessionManager.Instance.AppDataBaseManager);
                }
            }

            // Every available handler saves, not only the selected one, so configuration made for
            // other readers is kept too.
            var evanablelist = BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers();
            foreach (var readerHandler in evanablelist)
            {
                readerHandler.SaveConfiguredSettings(SessionManager.Instance.AppDataBaseManager);
            }

            BarcodeSettingsManager.Instance.Settings = sett;
            BarcodeSettingsManager.Instance.SaveSettings();
        }

        /// <summary>
        /// Writes each setting only when the view differs from the value captured at open, and
        /// applies live changes to the running managers. Returns true only for a shortcut or
        /// cache-location change. isBackSyncEnabledNew is non-null only when the sync switch itself
        /// changed.
        /// </summary>
        public bool SaveSettings(out bool? isBackSyncEnabledNew)
        {
            bool needsToClose = false;
            isBackSyncEnabledNew = null;

            // Each comparison is against the constructor's snapshot, so reopening and pressing OK
            // without edits writes nothing.
            if (_View.ShowToastMessagesEnabled != _OriShowToastMessagesEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ShowToastMessages", _View.ShowToastMessagesEnabled);
            }

            if (_View.DisableVirtualKeyboardEnabled != _OriDisableVirtualKeyboardEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("DisableVirtualKeyboard", _View.DisableVirtualKeyboardEnabled);
            }

            if (_View.PlaySoundOnError != _OriPlaySoundOnErrorEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("PlaySoundOnError", _View.PlaySoundOnError);
            }

            if (_View.PlaySoundOnSuccess != _OriPlaySoundOnSuccessEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("PlaySoundOnSuccess", _View.PlaySoundOnSuccess);
            }

            if (_View.PlaySoundOnMessage != _OriPlaySoundOnMessageEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("PlaySoundOnMessage", _View.PlaySoundOnMessage);
            }

            if (_View.UseYourLocationEnabled != _OriUseYourLocationEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("UseYourLocation", _View.UseYourLocationEnabled);
            }

            if (_View.CloseWindowOnEnterEscEnabled != _OriCloseWindowOnEnterEscEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("CloseWindowOnEnterEsc", _View.CloseWindowOnEnterEscEnabled);
                SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled = _View.CloseWindowOnEnterEscEnabled;
            }

            // The value is parsed again here; CheckSettings already rejected formats that fail and
            // values below 1.
            if (Int32.Parse(_View.ChangeLogCleanUpInterval) != _OriChangeLogCleanUpInterval)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogCleanUpInterval", Int32.Parse(_View.ChangeLogCleanUpInterval));
            }

            if (_View.PictureSizeWidth != _OriPictureSizeWidth)
            {
                SessionManager.Instance.AppDataBaseManager.SaveSetting("SettingsPhotoSizeW", _View.PictureSizeWidth);
            }

            if (_View.PictureSizeHeight != _OriPictureSizeHeight)
            {
                SessionManager.Instance.AppDataBaseManager.SaveSetting("SettingsPhotoSizeH", _View.PictureSizeHeight);
            }

            // The interval is parsed even when sync is disabled.
            bool bgSyncOnChanged = _View.BGSyncEnabled != _OriBGSyncEnabled;
            bool bgSyncIntervalChanged = Int32.Parse(_View.BGSyncInterval) != _OriBGSyncInterval;

            if (bgSyncOnChanged || bgSyncIntervalChanged)
            {
                if (bgSyncOnChanged)
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("BGSyncEnabled", _View.BGSyncEnabled);
                    // Reported back so the caller learns the new on/off state through
                    // ChangedSettings.
                    isBackSyncEnabledNew = _View.BGSyncEnabled;
                }

                if (bgSyncIntervalChanged)
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("BGSyncInterval", Int32.Parse(_View.BGSyncInterval));
                }

                // The synchronizer gets 0 when sync is off, otherwise the entered interval.
                BackgroundSynchronizer.Instance.SetInterval(_View.BGSyncEnabled ? Int32.Parse(_View.BGSyncInterval) : 0);
            }

            // Shortcut changes are applied to the running manager and also require the close
            // action.
            if (_View.ShortcutsEnabled != _OriShortCutEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ShortcutEnabled", _View.ShortcutsEnabled);
                SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled = _View.ShortcutsEnabled;
                needsToClose = true;
            }

            // The files were already moved in OnCacheableFilesLocationChanged; here only the close
            // action is requested.
            if (_View.CacheableFilesLocationInternal != _OriUseInternalStorageForCacheableFiles)
            {
                needsToClose = true;
            }

            // The index is compared with the shifted baseline, so a pure auto-mode toggle does not
            // count as a change unless the matched interval differs.
            var newConnectionMonitorInterval = _View.ConnectionMonitoringIntervalIndex;
            if (newConnectionMonitorInterval != _ConnMonitoringIntervalSelectedIndex)
            {
                int newIntVal;
                // With "never" shown, index 0 means 0 (no monitoring) and other indices are offset
                // by one; for example index 3 becomes INTERVALS[2].
                if (newConnectionMonitorInterval == 0 && _IsNeverConnMonitoringOptionVisible)
                {
                    newIntVal = 0;
                }
                else
                {
                    newIntVal = ConnectionStateMonitor.INTERVALS[newConnectionMonitorInterval - (_IsNeverConnMonitoringOptionVisible ? 1 : 0)];
                }

                SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringInterval", newIntVal);
                ConnectionStateMonitor.Instance.ChangeInterval(newIntVal);
                ConnectionStateMonitor.Instance.Reset(true);
            }

            var newConnectionMonitorTimeoutIndex = _View.ConnectionMonitoringTimeoutIndex;
            // The timeout list never has a leading extra entry, so its index maps directly into
            // TIMEOUT_INTERVALS.
            if (newConnectionMonitorTimeoutIndex != _ConnMonitoringIntervalTimeoutIndex)
            {
                var newIntVal = ConnectionStateMonitor.TIMEOUT_INTERVALS[newConnectionMonitorTimeoutIndex];

                SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringTimeoutInterval", newIntVal);
                ConnectionStateMonitor.Instance.TimeoutSec = newIntVal;
            }

            // Only the stored mode is written here; CheckSettings already got the logout
            // confirmation this change requires.
            var newIsConnectionModeAutoOnlineOfflineSet = _View.IsConnectionModeAutoOnlineOfflineSet;
            if (newIsConnectionModeAutoOnlineOfflineSet != _IsConnectionModeAutoOnlineOfflineSet)
            {
                // When auto online/offline is turned off, the stored mode keeps the current online
                // or offline state. The client's own automatic mode is the strict one: the login
                // keeps only that mode of a client-set connection mode.
                CurrentConnectionMode newMode = newIsConnectionModeAutoOnlineOfflineSet ? CurrentConnectionMode.StrictAutoOnlineOffline :
                                                    (ConnectionStateManager.Inst.IsOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online);
                SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int)newMode);
            }

            var newCalendarIntegrationEnabled = _View.CalendarIntegrationEnabled;
            if (newCalendarIntegrationEnabled != _IsCalendarIntegrationEnabled)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("CalendarIntegrationEnabled", newCalendarIntegrationEnabled);
                // Turning integration off resets the platform calendar, passing whether
                // integration is still enabled.
                if (!newCalendarIntegrationEnabled)
                {
                    bool integrationEnabled = CalendarIntegration.IsEnabled();
                    MNPlatform.Inst.CalendarManager.Reset(SessionManager.Instance.AppDataBaseManager, integrationEnabled);
                }
            }

            // The view index is converted back to the 1-based stored level and cast to MNLogLevel
            // for the live change.
            var newLogLevelIndex = _View.LogLevelIndex + 1;
            if (newLogLevelIndex != _OriLogLevelIndex)
            {
                SessionManager.Instance.AppDataBaseManager.SaveSetting("LogLevel", newLogLevelIndex);
                MNPlatform.Inst.TraceHandler.ChangeLogLevel((MNLogLevel)newLogLevelIndex);
            }

            return needsToClose;
        }

        /// <summary>
        /// Builds barcode settings from the view. The radio index is turned into a scanner mode
        /// through the same handler list the radios were built from, and the RFID settings are
        /// taken from the pending dialog edit or else from the persisted ones.
        /// </summary>
        private MNBarcodeSettings GetCurrentBarcodeSettings()
        {
            MNBarcodeSettings sett = _View.GetBarcodeSettings();
            // A null index means no reader radio is selected.
            if (sett.SelectedBarcodeModeIndex == null)
            {//switched off
                sett.BarcodeScannerMode = BarcodeScannerMode.Off;
            }
            else
            {
                sett.BarcodeScannerMode = BarcodeHelper.GetScannerModeByReaderHandler(BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers()[sett.SelectedBarcodeModeIndex.Value]);
            }

            // Without this, an accepted RFID dialog would never reach OnOkThread's RFID mode
            // comparison.
            sett.RFIDSettings = _RFIDDeviceSettings ?? BarcodeSettingsManager.Instance.Settings.RFIDSettings;

            return sett;
        }

        /// <summary>
        /// Opens a reader's configuration dialog. Index -1 means RFID; other indices refer to the
        /// handler list. Depending on the handler, the reader is fully deinitialized or only
        /// disabled first, and is restored when the dialog closes.
        /// </summary>
        private void OnConfigureBarcodeModeButtonClicked(int index)
        {
            if (index == -1)
            {
                OnRFIDConfigureClicked();
                return;
            }

            IBarcodeReaderHandler readerHandler = BarcodeManager.GetAvalailableNotNfcNotRFIDHandlers()[index];
            bool reEnableReaderAfterConfiguration = false;
            // Deinit handlers get the whole barcode manager shut down while configuring.
            if (readerHandler.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit)
            {
                BarcodeHelper.DeinitializeBarcodeManager();
            }
            else if (readerHandler.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Disable)
            {
                // Disable handlers only turn off the reader if it is the active, enabled one. The
                // flag makes the callback turn it back on.
                if (BarcodeManager.ReaderHandler == readerHandler && BarcodeManager.IsReaderEnabled)
                {
                    BarcodeManager.Reader.IsEnabled = false;
                    reEnableReaderAfterConfiguration = true;
                }
            }
                        
            // Passes the current shortcut switch so the reader dialog can take it into account.
            readerHandler.ShowConfigurationDialog(this, ok =>
                {
                    if (reEnableReaderAfterConfiguration)
                    {
                        // Re-enabling is asynchronous. If it fails, the error is shown and the
                        // reinit flag is not set.
                        BarcodeManager.Reader.SetEnabledToTrueAsync(ex =>
                        {
                            if (ex != null)
                            {
                                ErrorHelper.ShowError(ex, null);
                            }
                            else
                            {
                                HandleOkAndNotOkOnReaderConfigClose(ok, readerHandler);                                
                            }
                        });
                    }
                    else
                    {
                        HandleOkAndNotOkOnReaderConfigClose(ok, readerHandler);
                    }
                }, new ActualSettings() {IsShortcutEnabled = _View.ShortcutsEnabled}, null);
                
        }

        /// <summary>
        /// Cancelling a dialog that deinitialized the manager restores readers from the settings
        /// snapshot taken when the dialog opened. The reinit flag is set only after that init
        /// completes; otherwise it is set at once.
        /// </summary>
        private void HandleOkAndNotOkOnReaderConfigClose(bool ok, IBarcodeReaderHandler readerHandler)
        {
            if (!ok && readerHandler.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit)
            {
                BarcodeHelper.DeinitializeBarcodeManager();
                // The final true argument matches the call in OnCloseClicked; the completion
                // action sets the reinit flag.
                BarcodeHelper.InitializeReaders(this._BarcodeSettings, (ex, finished) => ErrorHelper.ShowError(ex, finished), () => this.HandleOkOnReaderConfigClose(readerHandler), true);
            }
            else
            {
                HandleOkOnReaderConfigClose(readerHandler);
            }
        }

        /// <summary>
        /// Only Deinit and Disable handlers touched the running reader, so only they require a
        /// reinit on OK or close.
        /// </summary>
        private void HandleOkOnReaderConfigClose(IBarcodeReaderHandler readerHandler)
        {
            if (readerHandler.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Deinit ||
                readerHandler.BarcodeReaderDeinitializationBeforeConfig == BarcodeReaderDeinitializationBeforeConfig.Disable)
            {
                _BarcodeManagerReinitNeeded = true;
            }
        }

        /// <summary>
        /// Edits a copy of the persisted RFID settings, or the previous pending edit, so nothing
        /// persists until OK. Accepting stores the result as the pending edit.
        /// </summary>
        private void OnRFIDConfigureClicked()
        {
            var view = MNPlatform.Inst.ViewFactory.CreateRFIDConfigureView();
            var controller = new RFIDConfigureController(view, _RFIDDeviceSettings ?? BarcodeSettingsManager.Instance.Settings.RFIDSettings.Copy());
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this,
                Strings.RFID_CONFIGURATION_TITLE,
                controller,
                controller.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue,
                yes =>
                {
                    if (yes)
                    {
                        // Picked up by GetCurrentBarcodeSettings; saved only if OnOkThread detects
                        // a change.
                        _RFIDDeviceSettings = controller.Settings.Settings.RFIDSettings;
                    }
                });
        }

        /// <summary>
        /// Picking an entry writes the chosen index straight to the view's interval selection.
        /// </summary>
        private void OnShowConnectionIntervalContext(MNRect rect, IList<string> intervalTexts)
        {
            ShowContext(rect, intervalTexts, (index) => _View.ConnectionMonitoringIntervalIndex = index);
        }

        private void OnShowConnectionTimeoutContext(MNRect rect, IList<string> intervalTexts)
        {
            ShowContext(rect, intervalTexts, (index) => _View.ConnectionMonitoringTimeoutIndex = index);
        }

        /// <summary>
        /// Menu keys are the entry indices as strings and are parsed back in the callback, so list
        /// order must match the view's list.
        /// </summary>
        private void ShowContext(MNRect rect, IList<string> intervalTexts, Action<int> selectedCallback)
        {
            var options = new List<MNMenuItem>();
            for (int i = 0; i < intervalTexts.Count; i++)
            {
                options.Add(new MNMenuItem(i.ToString(), intervalTexts[i]));
            }

            MNPlatform.Inst.ModalMenuHandler.Show(options,
                x => { if (selectedCallback != null) { selectedCallback(Int32.Parse(x)); } },
                this,
                rect);
        }

        /// <summary>
        /// Same index-as-key scheme; the chosen 0-based index goes to the view and is converted to
        /// the stored level in SaveSettings.
        /// </summary>
        private void ShowLogLevels(MNRect rect, IList<string> intervalTexts)
        {
            var options = new List<MNMenuItem>();
            for (int i = 0; i < intervalTexts.Count; i++)
            {
                options.Add(new MNMenuItem(i.ToString(), intervalTexts[i]));
            }

            MNPlatform.Inst.ModalMenuHandler.Show(options,
                x => { _View.LogLevelIndex = Int32.Parse(x); },
                this,
                rect);
        }

        /// <summary>
        /// Clears the geocoded address cache in the app database after a yes.
        /// </summary>
        private void OnDeleteGeocodedAddressesCacheClicked(object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.PUSH_NOTIFICATION_CLEAR_CACHE_QUESTION,
                (yes) =>
                {
                    if (yes)
                    {
                        SessionManager.Instance.AppDataBaseManager.ClearGeocodedAddressesCache();
                    }
                }, owner);
        }

        /// <summary>
        /// Server import/export needs the add-on feature. With file browsing both are offered;
        /// without it only iOS gets the server option, and other platforms get none. Without the
        /// add-on feature, file browsing alone gives the file option.
        /// </summary>
        private ImportExportSettingsVisibility ImportExportVisibilty
        {
            get
            {
                if (SessionManager.Instance.AddonVersionHelper.IsServerFileSettingImportExportEnabled)
                {
                    if (MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles)
                    {
                        return ImportExportSettingsVisibility.Both;
                    }
                    else if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
                    {
                        return ImportExportSettingsVisibility.Server;
                    }
                }
                else if (MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles)
                {
                    return ImportExportSettingsVisibility.File;
                }
                return ImportExportSettingsVisibility.None;
            }
        }

        /// <summary>
        /// Downloads cacheable files for online pages in cancelable background work. The completion
        /// callback separates a declined online call, a user cancel, other errors and success.
        /// </summary>
        private void OnDownloadCacheableImagesClicked(object obj)
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(
                _View,
                (p) =>
                {
                    p.ProgressMessage = Strings.PLEASE_WAIT;

                    // Confirms that an online call may be made before the download starts; a
                    // declined check ends up in the completion callback as
                    // OnlineCallCanceledException, which is only logged.
                    PageActionBase.CheckOnlineCall(null, null, p, this);

                    try
                    {
                        var cancellation = new BackgroundSyncCancellation();
                        // The cancel handler removes itself first, so repeated taps do not call
                        // Cancel again.
                        p.SetCancelClicked(() =>
                        {
                            p.SetCancelClicked(null);
                            cancellation.Cancel();
                        });
                        p.IsCancelable = true;
                        // The download is composed from three steps: fetching page data in chunks,
                        // collecting the file infos from that data, and downloading the files
                        // without deletion, all sharing one cancellation.
                        SessionManager.Instance.CacheableFileDownloader.DownloadCacheableFilesForOnlinePages(p,
                            SessionManager.Instance.Configuration.Pages,
                            cancellation,
                            (page, filters, bookmarkKey) => { return new AldeLin.List.DataDownloader().DownloadData(page, null, filters, page.ChunkSize, bookmarkKey); },
                            (page, data, fields) => { return SessionManager.Instance.CacheableFileDownloader.CollectFileDownloadInfos(page, data, fields); },
                            (progressView, allFilesToDownload) => { SessionManager.Instance.CacheableFileDownloader.DownloadFilesWithoutDeletion(progressView, true, allFilesToDownload, cancellation); });
                    }
                    finally
                    {
                        // Always restores a non-cancelable progress view, also when the download
                        // throws.
                        p.IsCancelable = false;
                        p.SetCancelClicked(null);
                    }
                },
                (ex) =>
                {
                    if (ex != null)
                    {
                        // A declined online call is only logged, with no message box.
                        if (ex is OnlineCallCanceledException)
                        {
                            Trace.LogError(ex);
                        }
                        else
                        {
                            string msg;
                            // A user cancellation shows a fixed "cancelled" text instead of the
                            // exception message.
                            if (ex is CancelledException)
                            {
                                msg = Strings.DOWNLOADING_CACHEABLE_FILES_CANCELLED;
                                Trace.LogError("Downloading cacheable files has been cancelled.");
                            }
                            else
                            {
                                msg = ex.Message;
                                Trace.LogError(ex);
                            }

                            MNPlatform.Inst.MessageBoxHelper.ShowError(msg);
                        }
                    }
                    else
                    {
                        MNPlatform.Inst.MessageBoxHelper.Show(Strings.MENU_SETTINGS, Strings.DOWNLOADING_CACHEABLE_FILES_FINISHED);
                    }
                });
        }

        /// <summary>
        /// Resets the local calendar in background work with the current integration state; errors
        /// are logged and shown.
        /// </summary>
        private void OnResetLocalCalendarClicked()
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(
               this._View,
               (p) =>
               {
                   p.ProgressMessage = Strings.PLEASE_WAIT;
                   var integrationEnabled = CalendarIntegration.IsEnabled();
                   MNPlatform.Inst.CalendarManager.Reset(SessionManager.Instance.AppDataBaseManager, integrationEnabled);
               },
                delegate(Exception ex)
                {
                    if (ex != null)
                    {
                        Trace.LogError(ex);
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
                    }
                });
        }

        /// <summary>
        /// Tests the reader currently chosen in the view, before saving. The test is blocked if
        /// that mode's handler settings are invalid or the mode has no handler.
        /// </summary>
        private void OnBarcodeTestClicked()
        {
            var readerSettings = GetCurrentBarcodeSettings();

            if (!IsBarcodingSettingsValid(readerSettings.BarcodeScannerMode))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.BARCODE_TEST_CONFIGURATION_ERROR);
                return;
            }

            // The handler gets both the settings persisted at open and the ones from the view.
            _BarcodeTestHandler.Test(_BarcodeSettings, readerSettings);
        }

        #endregion

        /// <summary>
        /// Drops the close action so nothing can call it after the controller is destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _CloseAction = null;
        }
    }
}
