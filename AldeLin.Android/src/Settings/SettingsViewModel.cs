/*
 * Holds the state and commands behind a settings screen and relays user actions to callbacks
 * supplied by the host. The constructor only creates RelayCommand objects. Init must run before
 * the bound properties are read: it copies the sound, connection, shortcut, cache-location and
 * barcode values into fields and stores the callbacks. Commands and property setters then forward
 * clicks and toggles to those callbacks, and change notifications keep the bound views in step.
 * The host can push further state later through the Set and Enable methods. Destroy runs the
 * OnDestroy subscribers, then nulls every command and callback it lists, so later clicks on
 * commands that use ?. do nothing.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using AldeLin.Barcode;

namespace AldeLin.Settings
{

    /// <summary>
    /// The barcode-mode fields and helpers used here (_NfcEnabled, _RFIDEnabled,
    /// _BarcodeModeRadioButtonInfos, _SelectedBarcodeModeRadioButtonIndex, _BarcodeModeChanged,
    /// CallBarcodeModeChanged, RaisePropertyChangedForBarcodeModeChange) are not declared in this
    /// class, so they come from BarcodeSettingsViewModel.
    /// </summary>
    public class SettingsViewModel : BarcodeSettingsViewModel, ISettingsView, IProgressView, IViewBase
    {
        /// <summary>
        /// Click callbacks that take an object are invoked with this view model as the argument.
        /// All of them stay null until Init stores them.
        /// </summary>
        private Action<object>	_ResetDialogClicked;
		private Action<object>	_DeleteCacheableImagesClicked;
		private Action<object>	_DownloadCacheableImagesClicked;
		private Action<object>	_DeleteGeocodedAddressesCacheClicked;
		private Action<object>	_DeleteFlowFiltersClicked;
		private Action<object>	_PrinterConfigurationClicked;

        private Action _ShortcutsClicked;

        /// <summary>
        /// These callbacks receive the MNRect from the command together with the option list that
        /// matches the picker being opened.
        /// </summary>
        private Action<ViewModelController.MNRect, IList<string>> _ShowConnectionMonitorClicked;
        private Action<ViewModelController.MNRect, IList<string>> _ShowConnectionMonitorTimeoutClicked;
        private Action<ViewModelController.MNRect, IList<string>> _ShowLogLevelsClicked;
        /// <summary>
        /// Receives the barcode-mode slot index, 0 to 4, from the five configure commands, or -1
        /// from the RFID test command.
        /// </summary>
        private Action<int> _ConfigureBarcodeModeButtonClicked;

        private Action<ViewModelController.MNRect>	_ExportAppDataClicked;
        private Action<bool> _AutoOnlineOfflineClicked;
       	/// <summary>
       	/// Invoked with true when the cache location becomes external and with false when it
       	/// becomes internal. This is the negation of _IsCacheableFilesLocationInternal.
       	/// </summary>
       	private Action<bool> _CacheableFilesLocationClicked;
       	private Action<ViewModelController.MNRect>	_ExportSettingsClicked;
        private Action<ViewModelController.MNRect>	_ImportSettingsClicked;
        private Action _ResetCalendarClicked;

        private Action _BarcodeTestClicked;

        private Action _PinSetupClicked;

        /// <summary>
        /// Kept from Init and read on every get of the feature-availability properties below, which
        /// read its members with no null check.
        /// </summary>
        private ConnectionSettingParam _ConnectionSettingParam;
        private bool _BGSyncEnabled;
        private string _BGSyncInterval;
        private string _ChangeLogCleanUpInterval;
        /// <summary>
        /// Single source for the three mutually exclusive focus-behavior radio properties.
        /// </summary>
        private BarcodeFocusBehavior _BarcodeFocusBehavior;
        private bool _BarcodeFocusBehaviorOffEnabled;
        private bool _BarcodeFocusBehaviorNextFieldAfterScanEnabled;
        private bool _BarcodeFocusBehaviorSmartScanningEnabled;
        private bool _IsHIDConfigurationEnabled;
        private bool _IsDeviceSpecificConfigurationEnabled;

        /// <summary>
        /// Plain auto-property with no change notification. Its value is set once by Init.
        /// </summary>
        public bool PinSetupButtonVisible { get; set; }

        /// <summary>
        /// Subscribers run once, from Destroy, which clears the event afterwards.
        /// </summary>
        public event Action OnDestroy;

		public BarcodeSettingParam BarcodingInfo { get; private set; }

		#region Properties

		/// <summary>
		/// Reads _ConnectionSettingParam on each access, so reading it before Init throws.
		/// </summary>
		public bool IsBGSyncClientType { get => _ConnectionSettingParam.BackgroundSyncEnabled; }
		/// <summary>
		/// True only when background sync is switched on and the connection settings allow an
		/// interval. BGSyncEnabled raises a change for this property so the interval field's
		/// enabled state follows the toggle.
		/// </summary>
		public bool IsBGSyncIntervalEnabled { get => BGSyncEnabled && _ConnectionSettingParam.BackgroundSyncIntervalEnabled; }

		public bool BGSyncEnabled
		{
			get => _BGSyncEnabled;
			set
			{
				_BGSyncEnabled = value;
				RaisePropertyChanged(nameof(BGSyncEnabled));
				RaisePropertyChanged(nameof(IsBGSyncIntervalEnabled));
			}
		}

		public string BGSyncInterval
		{
			get => _BGSyncInterval;
			set
			{
				_BGSyncInterval = value;
				RaisePropertyChanged(nameof(BGSyncInterval));
			}
		}

        /// <summary>
        /// Held as text, converted from the numeric connection setting by Init.
        /// </summary>
        public String ChangeLogCleanUpInterval
        {
            get => _ChangeLogCleanUpInterval;
             set
            {
                _ChangeLogCleanUpInterval = value;
                RaisePropertyChanged(nameof(ChangeLogCleanUpInterval));
            }
        }

        public bool NfcEnabled
        {
            get => _NfcEnabled;
            // Setting through the property calls the base's CallBarcodeModeChanged before
            // notifying. Init writes _NfcEnabled directly so the initial value does not trigger
            // that call.
            set
            {
                _NfcEnabled = value;
                CallBarcodeModeChanged();
                RaisePropertyChanged(nameof(NfcEnabled));
            }
        }

        /// <summary>
        /// Copied from BarcodingInfo in Init and never raised as changed.
        /// </summary>
        public bool NfcAvailable
        {
            get; private set;
        }

        /// <summary>
        /// Same pattern as NfcEnabled: the setter calls CallBarcodeModeChanged, while Init writes
        /// the field directly.
        /// </summary>
        public bool RFIDEnabled
        {
            get => _RFIDEnabled;
            set
            {
                _RFIDEnabled = value;
                CallBarcodeModeChanged();
                RaisePropertyChanged(nameof(RFIDEnabled));
            }
        }

        public bool IsRFIDFeatureEnabled { get; set; }

        public bool RFIDAvailable
        {
            get;
            private set;
        }


		public bool BarcodeFocusBehaviorOff
		{
			// Each of the three focus properties is true only for its own enum value. A setter
			// acts only on true; a false write is ignored, because selecting another option is
			// what clears this one.
			get => _BarcodeFocusBehavior == BarcodeFocusBehavior.Off;
			set
			{
				// The setter raises changes for the other two options so their bound radio buttons
				// refresh to false.
				if (value)
				{
					_BarcodeFocusBehavior = BarcodeFocusBehavior.Off;
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorNextFieldAfterScan));
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorSmartScanning));
				}
			}
		}

		public bool BarcodeFocusBehaviorNextFieldAfterScan
		{
			get => _BarcodeFocusBehavior == BarcodeFocusBehavior.NextFieldAfterScan;
			set
			{
				if (value)
				{
					_BarcodeFocusBehavior = BarcodeFocusBehavior.NextFieldAfterScan;
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorOff));
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorSmartScanning));
				}
			}
		}

		public bool BarcodeFocusBehaviorSmartScanning
		{
			get => _BarcodeFocusBehavior == BarcodeFocusBehavior.SmartScanning;
			set
			{
				if (value)
				{
					_BarcodeFocusBehavior = BarcodeFocusBehavior.SmartScanning;
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorOff));
					RaisePropertyChanged(nameof(BarcodeFocusBehaviorNextFieldAfterScan));
				}
			}
		}

		/// <summary>
		/// These three flags control whether each focus option can be chosen, independent of which
		/// one is selected. EnableFocusBehavior sets them by enum value.
		/// </summary>
		public bool BarcodeFocusBehaviorOffEnabled
		{
			get => _BarcodeFocusBehaviorOffEnabled;
			set
			{
				_BarcodeFocusBehaviorOffEnabled = value;
				RaisePropertyChanged(nameof(BarcodeFocusBehaviorOffEnabled));
			}
		}

		public bool BarcodeFocusBehaviorNextFieldAfterScanEnabled
		{
			get => _BarcodeFocusBehaviorNextFieldAfterScanEnabled;
			set
			{
				_BarcodeFocusBehaviorNextFieldAfterScanEnabled = value;
				RaisePropertyChanged(nameof(BarcodeFocusBehaviorNextFieldAfterScanEnabled));
			}
		}

		public bool BarcodeFocusBehaviorSmartScanningEnabled
		{
			get => _BarcodeFocusBehaviorSmartScanningEnabled;
			set
			{
				_BarcodeFocusBehaviorSmartScanningEnabled = value;
				RaisePropertyChanged(nameof(BarcodeFocusBehaviorSmartScanningEnabled));
			}
		}

        public bool IsHIDConfigurationEnabled
        {
            get => _IsHIDConfigurationEnabled;
            set
            {
                // Notifies only on a real change, so writing the same value again raises nothing.
                if (_IsHIDConfigurationEnabled != value)
                {
                    _IsHIDConfigurationEnabled = value;
                    RaisePropertyChanged(nameof(IsHIDConfigurationEnabled));
                }
            }
        }

        public bool IsDeviceSpecificConfigurationEnabled
        {
            get => _IsDeviceSpecificConfigurationEnabled;
            set
            {
                if (_IsDeviceSpecificConfigurationEnabled != value)
                {
                    _IsDeviceSpecificConfigurationEnabled = value;
                    RaisePropertyChanged(nameof(IsDeviceSpecificConfigurationEnabled));
                }
            }
        }

        public bool IsSettingsImportExportEnabled { get; private set; }

        public RelayCommand PinSetupCommand { get; set; }

        public string PinSetupButtonLabel { get; private set; }

        #endregion Properties

        #region Methods

        private bool _CalendarIntegrationEnabled;

		/// <summary>
		/// Only wires commands to private handlers. The callbacks those handlers invoke are null
		/// until Init, so the handlers that use ?. do nothing until then.
		/// </summary>
		public SettingsViewModel() : base()
		{
			ResetDialogPreferencesCommand = new RelayCommand(OnResetDialogPreferencesCommand);
			DeleteCacheableImagesCommand = new RelayCommand(OnDeleteCacheableImagesCommand);
			DeleteGeocodedAddressesCacheCommand = new RelayCommand(OnDeleteGeocodedAddressesCacheCommand);
			DeleteFlowFiltersCommand = new RelayCommand(OnDeleteFlowFiltersCommand);
			DownloadCacheableImagesCommand = new RelayCommand(OnDownloadCacheableImagesCommand);
			ConfigureBarcodeModeButtonCommand0 = new RelayCommand(OnConfigureBarcodeModeButtonCommand0);
			ConfigureBarcodeModeButtonCommand1 = new RelayCommand(OnConfigureBarcodeModeButtonCommand1);
			ConfigureBarcodeModeButtonCommand2 = new RelayCommand(OnConfigureBarcodeModeButtonCommand2);
			ConfigureBarcodeModeButtonCommand3 = new RelayCommand(OnConfigureBarcodeModeButtonCommand3);
			ConfigureBarcodeModeButtonCommand4 = new RelayCommand(OnConfigureBarcodeModeButtonCommand4);
			TestRFIDButtonCommand = new RelayCommand(OnTestRFIDButtonCommand);
			BarcodTestButtonCommand = new RelayCommand(OnBarcodeTestButtonCommand);
			ShortcutSettingsCommand = new RelayCommand(OnShortcutSettingsCommand);
			PrinterConfigurationCommand = new RelayCommand(OnPrinterConfigurationCommand);

			AutoOnlineOfflineCommand = new RelayCommand(OnAutoOnlineOfflineCommand);

			ShowConnectionMonitorContextCommand = new RelayCommand<ViewModelController.MNRect>(OnShowConnectionMonitorContextCommand);
            ShowConnectionMonitorTimeoutContextCommand = new RelayCommand<ViewModelController.MNRect>(OnShowConnectionMonitorTimeoutContextCommand);
            ShowLogLevelsCommand = new RelayCommand<ViewModelController.MNRect>(OnShowLogLevelsCommand);
            ExportAppDataCommand = new RelayCommand<ViewModelController.MNRect>(OnExportAppDataCommand);

            ImportSettingsCommand = new RelayCommand<ViewModelController.MNRect>(OnImportSettingsCommand);
            ExportSettingsCommand = new RelayCommand<ViewModelController.MNRect>(OnExportSettingsCommand);
            ResetLocalCalendarCommand = new RelayCommand(OnResetLocalCalendarCommand);
            CalendarIntegrationCommand = new RelayCommand(OnCalendarIntegrationCommand);

            PinSetupCommand = new RelayCommand(OnPinSetupCommand);
		}

        private bool _PlaySoundOnError;
        private bool _PlaySoundOnSuccess;
        private bool _PlaySoundOnMessage;
        private bool _CloseWindowOnEnterEscEnabled;
        private bool _UseYourLocationEnabled;
        private bool _ShortcutsEnabled;
        private IList<string> _ConnectionMonitoringIntervalTexts;
        private int _ConnectionMonitoringIntervalIndex;
        private IList<string> _ConnectionMonitoringTimeoutTexts;
        private int _ConnectionMonitoringTimeoutIndex;
        private IList<string> _LogLevelTexts;
        private int _LogLevelIndex;
        private bool _IsConnectionModeAutoOnlineOfflineSet;
		private bool _IsCacheableFilesLocationInternal;


		/// <summary>
		/// Must be called once after construction and before the view binds. It loads the initial
		/// values, then stores the callbacks. Several values are assigned through setters that
		/// raise change events, while the barcode fields are written directly to avoid the base
		/// mode-change call.
		/// </summary>
		public void Init(BarcodeSettingParam barcodingInfo, bool showToastMessages, bool playSoundOnError, bool playSoundOnSuccess, bool playSoundOnMessage,
			bool useYourLocation, bool disableVirtualKeyboard,
			int photoWidth, int photoHeight, bool closeWindowOnEnterEscEnabled, bool shortcutEnabled, bool isShortcutsSupported,
			ConnectionSettingParam connectionSettings,
			Action<int?, bool> barcodeModeChanged,
			Action<int> configureBarcodeModeButtonClicked,
			Action<object> resetDialogPrefButtonClicked,
			Action<object> deleteFlowFiltersButtonClicked,
			Action<ViewModelController.MNRect> exportAppDataButtonClicked,
			Action<bool> onAutoOnlineOfflineChanged,
			Action<object> configurePrinterButtonClicked,
			Action<object> deleteCacheableImagesClicked,
			Action onShortcutChanged,
			Action<ViewModelController.MNRect, IList<string>> onShowConnectionMonitorClicked,
			bool isCacheableFilesLocationChangeSupported,
			bool cacheableFilesLocationInternal,
			Action<bool> onCacheableFilesLocationChanged,
			Action<ViewModelController.MNRect> exportSettingsButtonClicked,
			Action<ViewModelController.MNRect> importSettingsButtonClicked,
			bool isSettingsImportExportEnabled,
			Action<ViewModelController.MNRect, IList<string>> onShowLogLevelsClicked,
			Action<object> deleteGeocodedAddressesCacheClicked,
			Action<ViewModelController.MNRect, IList<string>> onShowConnectionMonitorTimeoutClicked,
			Action<object> downloadCacheableImagesClicked,
			Action resetCalendarClicked,
			Action barcodeTestClicked,
			bool pinSetupButtonVisible, Action pinSetupClicked)
        {
            // These setters raise PropertyChanged for each value as it is loaded.
            PlaySoundOnError = playSoundOnError;
            PlaySoundOnSuccess = playSoundOnSuccess;
            PlaySoundOnMessage = playSoundOnMessage;
            UseYourLocationEnabled = useYourLocation;
            CloseWindowOnEnterEscEnabled = closeWindowOnEnterEscEnabled;

			// Assigned through the property, so a change for IsBGSyncIntervalEnabled is also
			// raised here.
			BGSyncEnabled = connectionSettings.BackgroundSyncOn;
			// Numeric connection values are turned into strings for text binding; for example, an
			// interval of 15 becomes "15".
			BGSyncInterval = connectionSettings.BackgroundSyncInterval.ToString();
            ChangeLogCleanUpInterval = connectionSettings.ChangeLogCleanUpInterval.ToString();

            ShortcutsEnabled = shortcutEnabled;
            IsShortcutsSupported = isShortcutsSupported;
            // IsBGSyncClientType, IsBGSyncIntervalEnabled and the connection-monitoring and auto
            // online/offline flags all read this reference from here on.
            _ConnectionSettingParam = connectionSettings;

			// The setter would invoke _CacheableFilesLocationClicked on a change. That field is
			// assigned only further down, so the handler passed to this call is not invoked for
			// the initial value.
			CacheableFilesLocationInternal = cacheableFilesLocationInternal;
			IsCacheableFilesLocationChangeSupported = isCacheableFilesLocationChangeSupported;

			BarcodingInfo = barcodingInfo;
			// Backing fields are written directly so that CallBarcodeModeChanged does not run
			// while the initial values are loaded.
			_NfcEnabled = BarcodingInfo.Settings.IsNfcEnabled;
            NfcAvailable = BarcodingInfo.IsNFCBarcodingAvailable;
            _RFIDEnabled = BarcodingInfo.Settings.IsRFIDEnabled;
            RFIDAvailable = BarcodingInfo.IsRFIDBarcodingAvailable;
            IsRFIDFeatureEnabled = BarcodingInfo.IsRFIDFeatureEnabled;
            _BarcodeFocusBehavior = BarcodingInfo.Settings.FocusBehavior;
            _IsConnectionModeAutoOnlineOfflineSet = connectionSettings.AutoOnlineOfflineOn;

            // Copies the list so that padding it below leaves the BarcodeSettingParam's own list
            // unchanged.
            _BarcodeModeRadioButtonInfos = new List<BarcodeModeRadioButtonInfo>(barcodingInfo.RadioButtonInfos);
            // Pads to five entries to match the five configure commands (0 to 4) and the
            // "BarcodeModeRadioButtonInfo" + index names. For example, 3 supplied infos get 2
            // default ones added. Lists longer than five are kept as they are.
            while (_BarcodeModeRadioButtonInfos.Count < 5)
            {
                _BarcodeModeRadioButtonInfos.Add(new BarcodeModeRadioButtonInfo());
            }
            // The index is written directly, without a range check against the padded list.
            _SelectedBarcodeModeRadioButtonIndex = barcodingInfo.SelectedRadioButtonIndex;
            // Raised before _BarcodeModeChanged is replaced, so views refresh to the loaded mode
            // first.
            RaisePropertyChangedForBarcodeModeChange();
            // Stored only after the initial barcode state is in place.
            _BarcodeModeChanged = barcodeModeChanged;
			_ConfigureBarcodeModeButtonClicked = configureBarcodeModeButtonClicked;
            _ResetDialogClicked = resetDialogPrefButtonClicked;
            _DeleteFlowFiltersClicked = deleteFlowFiltersButtonClicked;
            _ExportAppDataClicked = exportAppDataButtonClicked;
            _AutoOnlineOfflineClicked = onAutoOnlineOfflineChanged;
            _PrinterConfigurationClicked = configurePrinterButtonClicked;
            _DeleteCacheableImagesClicked = deleteCacheableImagesClicked;
            _DeleteGeocodedAddressesCacheClicked = deleteGeocodedAddressesCacheClicked;
            _ShortcutsClicked = onShortcutChanged;

            _ShowConnectionMonitorClicked = onShowConnectionMonitorClicked;
            _ShowConnectionMonitorTimeoutClicked = onShowConnectionMonitorTimeoutClicked;
            _ShowLogLevelsClicked = onShowLogLevelsClicked;
            _CacheableFilesLocationClicked = onCacheableFilesLocationChanged;
            _ExportSettingsClicked = exportSettingsButtonClicked;
            _ImportSettingsClicked = importSettingsButtonClicked;

            IsSettingsImportExportEnabled = isSettingsImportExportEnabled;

            _DownloadCacheableImagesClicked = downloadCacheableImagesClicked;

            _ResetCalendarClicked = resetCalendarClicked;

            _BarcodeTestClicked = barcodeTestClicked;
			_PinSetupClicked = pinSetupClicked;
			PinSetupButtonVisible = pinSetupButtonVisible;
		}

        /// <summary>
        /// Writes both backing fields directly and then raises every dependent name at once. The -1
        /// guard in ConnectionMonitoringIntervalIndex therefore does not apply here, and the index
        /// must be valid for the list before ConnectionMonitoringIntervalText is read.
        /// </summary>
        public void SetConnMonitoringListAndIndex(List<string> connectionMonitoringIntervalTexts, int index)
        {
            _ConnectionMonitoringIntervalTexts = connectionMonitoringIntervalTexts;
            _ConnectionMonitoringIntervalIndex = index;
            RaisePropertyChanged(nameof(ConnectionMonitoringIntervalTexts));
            RaisePropertyChanged(nameof(ConnectionMonitoringIntervalIndex));
            RaisePropertyChanged(nameof(ConnectionMonitoringIntervalText));
            // Given as a literal string because no property of this name is declared in this
            // class; listeners that match on the name still receive it.
            RaisePropertyChanged("ConnectionMonitoringIntervalListPickerItems");
        }

        /// <summary>
        /// Same direct-field pattern as the interval method. A -1 index is stored as is here.
        /// </summary>
        public void SetConnMonitoringTimeoutListAndIndex(List<string> connectionMonitoringTimeoutTexts, int index)
        {
            _ConnectionMonitoringTimeoutTexts = connectionMonitoringTimeoutTexts;
            _ConnectionMonitoringTimeoutIndex = index;
            RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutTexts));
            RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutIndex));
            RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutText));
            RaisePropertyChanged("ConnectionMonitoringTimeoutListPickerItems");
        }

        /// <summary>
        /// Unlike the two connection methods, this goes through the properties, so an index of -1
        /// is ignored and the previous log level stays selected.
        /// </summary>
        public void SetLogLevelListAndIndex(List<string> logLevelTexts, int index)
        {
            LogLevelTexts = logLevelTexts;
            LogLevelIndex = index;
        }

        #region Dialog Preferences

        public RelayCommand ResetDialogPreferencesCommand { get; set; }

		/// <summary>
		/// Passes this view model to the callback. Does nothing before Init and after Destroy.
		/// </summary>
		private void OnResetDialogPreferencesCommand()
		{
			_ResetDialogClicked?.Invoke(this);
		}
		#endregion

		#region Geo code addres cache

		public RelayCommand DeleteCacheableImagesCommand { get; set; }
        public RelayCommand DeleteGeocodedAddressesCacheCommand { get; set; }

		private void OnDeleteCacheableImagesCommand()
		{
			_DeleteCacheableImagesClicked?.Invoke(this);
		}
        #endregion

        #region Flow filters

        public RelayCommand DeleteFlowFiltersCommand { get; set; }

        private void OnDeleteFlowFiltersCommand()
        {
            _DeleteFlowFiltersClicked?.Invoke(this);
        }
        #endregion

        #region ExportAppData

        public RelayCommand<ViewModelController.MNRect> ExportAppDataCommand { get; set; }

        /// <summary>
        /// Forwards the command's MNRect to the callback unchanged.
        /// </summary>
        public void OnExportAppDataCommand(ViewModelController.MNRect rect)
        {
            _ExportAppDataClicked?.Invoke(rect);
        }

        #endregion 

        #region PrinterConfiguration

        public RelayCommand PrinterConfigurationCommand { get; set; }

		/// <summary>
		/// Passes this view model to the printer configuration callback. Does nothing while that
		/// callback is null.
		/// </summary>
		private void OnPrinterConfigurationCommand()
		{
			_PrinterConfigurationClicked?.Invoke(this);
		}

		#endregion

        #region ImportExportSettings

        public RelayCommand<ViewModelController.MNRect> ExportSettingsCommand { get; set; }

        /// <summary>
        /// Export and import each pass the command's MNRect to their own callback.
        /// </summary>
        public void OnExportSettingsCommand(ViewModelController.MNRect rect)
        {
            _ExportSettingsClicked?.Invoke(rect);
        }

        public RelayCommand<ViewModelController.MNRect> ImportSettingsCommand { get; set; }

        public void OnImportSettingsCommand(ViewModelController.MNRect rect)
        {
            _ImportSettingsClicked?.Invoke(rect);
        }

        #endregion ImportExportSettings

        #region ResetLocalCalendar

        public RelayCommand ResetLocalCalendarCommand { get; set; }

        /// <summary>
        /// Calls the parameterless reset-calendar callback when one has been stored.
        /// </summary>
        public void OnResetLocalCalendarCommand()
        {
            _ResetCalendarClicked?.Invoke();
        }

        #endregion ResetLocalCalendar

        #region CalendarIntegration

        public bool CalendarIntegrationEnabled
        {
            get => _CalendarIntegrationEnabled;
            set
            {
                _CalendarIntegrationEnabled = value;
                RaisePropertyChanged(nameof(CalendarIntegrationEnabled));
            }
        }

        public RelayCommand CalendarIntegrationCommand { get; set; }

        /// <summary>
        /// Empty body: running the command changes nothing, and CalendarIntegrationEnabled changes
        /// only through its setter.
        /// </summary>
        private void OnCalendarIntegrationCommand()
        {
        }

        #endregion

        /// <summary>
        /// Builds a new settings object from the current fields on each call. Later changes to this
        /// view model do not alter a settings object already returned.
        /// </summary>
        public MNBarcodeSettings GetBarcodeSettings()
		{
			MNBarcodeSettings settings = new MNBarcodeSettings()
			{
				FocusBehavior = _BarcodeFocusBehavior,
				SelectedBarcodeModeIndex = _SelectedBarcodeModeRadioButtonIndex,
				IsNfcEnabled = _NfcEnabled,
			    IsRFIDEnabled = _RFIDEnabled
			};
			return settings;
		}

		/// <summary>
		/// Constant false; the showToastMessages argument of Init is not stored.
		/// </summary>
		public bool ShowToastMessagesEnabled => false;

        /// <summary>
        /// Constant false; the disableVirtualKeyboard argument of Init is not stored.
        /// </summary>
        public bool DisableVirtualKeyboardEnabled => false;

        public bool PlaySoundOnError
        {
            get => _PlaySoundOnError;
            set
            {
                _PlaySoundOnError = value;
                RaisePropertyChanged(nameof(PlaySoundOnError));
            }
        }

        public bool PlaySoundOnSuccess
        {
            get => _PlaySoundOnSuccess;
            set
            {
                _PlaySoundOnSuccess = value;
                RaisePropertyChanged(nameof(PlaySoundOnSuccess));
            }
        }

        public bool PlaySoundOnMessage
        {
            get => _PlaySoundOnMessage;
            set
            {
                _PlaySoundOnMessage = value;
                RaisePropertyChanged(nameof(PlaySoundOnMessage));
            }
        }

        public bool CloseWindowOnEnterEscEnabled
        {
            get => _CloseWindowOnEnterEscEnabled;
            set
            {
                _CloseWindowOnEnterEscEnabled = value;
                RaisePropertyChanged(nameof(CloseWindowOnEnterEscEnabled));
            }
        }

        public bool UseYourLocationEnabled
        {
            get => _UseYourLocationEnabled;
            set
            {
                _UseYourLocationEnabled = value;
                RaisePropertyChanged(nameof(UseYourLocationEnabled));
            }
        }

        public void SetBarcodeScannerMode(int? index, bool nfcEnabled, bool rfidEnabled)
        {
            // Goes through the properties, so each assignment calls CallBarcodeModeChanged and
            // notifies, two calls in total. The index argument is not read here.
            NfcEnabled = nfcEnabled;
            RFIDEnabled = rfidEnabled;
        }

        public void SetBarcodeModeConfigurationEnabled(int index, bool isEnabled)
        {
            // Index must be within the padded list, normally 0 to 4, or the list indexer throws.
            // The raised name is built from the index, for example "BarcodeModeRadioButtonInfo2".
            _BarcodeModeRadioButtonInfos[index].IsConfigurationEnabled = isEnabled;
            RaisePropertyChanged("BarcodeModeRadioButtonInfo" + index);
        }

        public RelayCommand ConfigureBarcodeModeButtonCommand0 { get; set; }

        /// <summary>
        /// The five configure handlers differ only in the fixed slot number, 0 to 4, they pass to
        /// the shared callback.
        /// </summary>
        private void OnConfigureBarcodeModeButtonCommand0()
        {
            _ConfigureBarcodeModeButtonClicked?.Invoke(0);
        }

        public RelayCommand ConfigureBarcodeModeButtonCommand1 { get; set; }

        private void OnConfigureBarcodeModeButtonCommand1()
        {
            _ConfigureBarcodeModeButtonClicked?.Invoke(1);
        }

        public RelayCommand ConfigureBarcodeModeButtonCommand2 { get; set; }

        private void OnConfigureBarcodeModeButtonCommand2()
        {
            _ConfigureBarcodeModeButtonClicked?.Invoke(2);
        }

        public RelayCommand ConfigureBarcodeModeButtonCommand3 { get; set; }

        private void OnConfigureBarcodeModeButtonCommand3()
        {
            _ConfigureBarcodeModeButtonClicked?.Invoke(3);
        }

        public RelayCommand ConfigureBarcodeModeButtonCommand4 { get; set; }

        private void OnConfigureBarcodeModeButtonCommand4()
        {
            _ConfigureBarcodeModeButtonClicked?.Invoke(4);
        }

        public RelayCommand<ViewModelController.MNRect> ShowConnectionMonitorContextCommand { get; set; }

        /// <summary>
        /// Passes the current interval option list along with the MNRect, so the callback can show
        /// the choices.
        /// </summary>
        public void OnShowConnectionMonitorContextCommand(ViewModelController.MNRect rect)
        {
            _ShowConnectionMonitorClicked?.Invoke(rect, ConnectionMonitoringIntervalTexts);
        }

        public RelayCommand<ViewModelController.MNRect> ShowConnectionMonitorTimeoutContextCommand { get; set; }

        /// <summary>
        /// Same as the interval picker, but sends the timeout option list.
        /// </summary>
        public void OnShowConnectionMonitorTimeoutContextCommand(ViewModelController.MNRect rect)
        {
            _ShowConnectionMonitorTimeoutClicked?.Invoke(rect, ConnectionMonitoringTimeoutTexts);
        }

        public RelayCommand<ViewModelController.MNRect> ShowLogLevelsCommand { get; set; }

        /// <summary>
        /// Sends the log-level option list with the MNRect.
        /// </summary>
        public void OnShowLogLevelsCommand(ViewModelController.MNRect rect)
        {
            _ShowLogLevelsClicked?.Invoke(rect, LogLevelTexts);
        }

        public RelayCommand ShortcutSettingsCommand { get; set; }

        public void OnShortcutSettingsCommand()
        {
            _ShortcutsClicked?.Invoke();
        }

        public bool ShortcutsEnabled
        {
            get => _ShortcutsEnabled;
            set
            {
                _ShortcutsEnabled = value;
                RaisePropertyChanged(nameof(ShortcutsEnabled));
            }
        }

        public bool IsShortcutsSupported
        {
            get;
            private set;
        }

		public bool IsCacheableFilesLocationChangeSupported
		{
			get;
			private set;
		}

        public RelayCommand AutoOnlineOfflineCommand { get; set; }

        /// <summary>
        /// Passes the value held in _IsConnectionModeAutoOnlineOfflineSet at the moment the command
        /// runs.
        /// </summary>
        public void OnAutoOnlineOfflineCommand()
        {
            _AutoOnlineOfflineClicked?.Invoke(_IsConnectionModeAutoOnlineOfflineSet);
        }

        /// <summary>
        /// The four Set...Clicked and Set...KeyText methods have empty bodies. The argument is
        /// discarded and nothing is stored or raised.
        /// </summary>
        public void SetDeleteStartScanButtonClicked(Action deleteM3BarcodeButtonClicked)
		{
		}

		public void SetDeleteNextBarcodeButtonClicked(Action deleteNextBarcodeButtonClicked)
		{
		}

		public void SetNextBarcodeFieldKeyText(string keyText)
		{
		}

		public void SetStartBarcodeKeyText(string keyText)
		{
		}

        /// <summary>
        /// Both picture sizes are constant 0; the photoWidth and photoHeight arguments of Init are
        /// not stored.
        /// </summary>
        public int PictureSizeHeight  => 0;

        public int PictureSizeWidth  => 0;

        /// <summary>
        /// Enum values other than the three listed match no case, and nothing changes.
        /// </summary>
        public void EnableFocusBehavior(BarcodeFocusBehavior behavior, bool enabled)
		{
			switch (behavior)
			{
				case BarcodeFocusBehavior.Off:
					BarcodeFocusBehaviorOffEnabled = enabled;
					break;
				case BarcodeFocusBehavior.NextFieldAfterScan:
					BarcodeFocusBehaviorNextFieldAfterScanEnabled = enabled;
					break;
				case BarcodeFocusBehavior.SmartScanning:
					BarcodeFocusBehaviorSmartScanningEnabled = enabled;
					break;
			}
		}
		/// <summary>
		/// Writes the field directly, since a value other than true can't be passed to the radio
		/// setters. All three names are raised afterwards so every bound option refreshes.
		/// </summary>
		public void SetFocusBehavior(BarcodeFocusBehavior behavior)
		{
			switch (behavior)
			{
				case BarcodeFocusBehavior.Off:
					_BarcodeFocusBehavior = BarcodeFocusBehavior.Off;
					break;
				case BarcodeFocusBehavior.NextFieldAfterScan:
					_BarcodeFocusBehavior = BarcodeFocusBehavior.NextFieldAfterScan;
					break;
				case BarcodeFocusBehavior.SmartScanning:
					_BarcodeFocusBehavior = BarcodeFocusBehavior.SmartScanning;
					break;
			}
			// These run even when the behavior matched no case, in which case the field keeps its
			// previous value.
			RaisePropertyChanged(nameof(BarcodeFocusBehaviorOff));
			RaisePropertyChanged(nameof(BarcodeFocusBehaviorNextFieldAfterScan));
			RaisePropertyChanged(nameof(BarcodeFocusBehaviorSmartScanning));
		}

        /// <summary>
        /// Both enabled flags read _ConnectionSettingParam, so they need Init to have run.
        /// </summary>
        public bool ConnectionMonitoringIntervalSettingEnabled { get => _ConnectionSettingParam.ConnectionStateEnabled; }
        /// <summary>
        /// Indexes the list with the current index, so it throws when the list is null or the index
        /// is outside the list.
        /// </summary>
        public String ConnectionMonitoringIntervalText { get => ConnectionMonitoringIntervalTexts[ConnectionMonitoringIntervalIndex]; }
        public bool ConnectionMonitoringTimeoutSettingEnabled { get => _ConnectionSettingParam.ConnectionTimeoutEnabled; }
        public String ConnectionMonitoringTimeoutText { get => ConnectionMonitoringTimeoutTexts[ConnectionMonitoringTimeoutIndex]; }

        public IList<string> ConnectionMonitoringIntervalTexts
        {
            get => _ConnectionMonitoringIntervalTexts;
            set
            {
                _ConnectionMonitoringIntervalTexts = value;
                RaisePropertyChanged(nameof(ConnectionMonitoringIntervalTexts));
                RaisePropertyChanged("ConnectionMonitoringIntervalListPickerItems");
                RaisePropertyChanged(nameof(ConnectionMonitoringIntervalText));
            }
        }

        public int ConnectionMonitoringIntervalIndex 
        { 
            get => _ConnectionMonitoringIntervalIndex;
            set
            {
                // A value of -1 is dropped, and the previous index and text stay selected. Any
                // other value is stored without a range check.
                if (value != -1)
                {
                    _ConnectionMonitoringIntervalIndex = value;
                    RaisePropertyChanged(nameof(ConnectionMonitoringIntervalIndex));
                    RaisePropertyChanged(nameof(ConnectionMonitoringIntervalText));
                }
            }
        }

        public IList<string> ConnectionMonitoringTimeoutTexts
        {
            get => _ConnectionMonitoringTimeoutTexts;
            set
            {
                _ConnectionMonitoringTimeoutTexts = value;
                RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutTexts));
                RaisePropertyChanged("ConnectionMonitoringTimeoutListPickerItems");
                RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutText));
            }
        }

        public int ConnectionMonitoringTimeoutIndex
        {
            get => _ConnectionMonitoringTimeoutIndex;
            set
            {
                if (value != -1)
                {
                    _ConnectionMonitoringTimeoutIndex = value;
                    RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutIndex));
                    RaisePropertyChanged(nameof(ConnectionMonitoringTimeoutText));
                }
            }
        }

        /// <summary>
        /// Like the connection texts, this needs a set list and an in-range index. Like them,
        /// LogLevelIndex ignores -1 and keeps the previous selection.
        /// </summary>
        public string LogLevelText { get => LogLevelTexts[LogLevelIndex]; }

        public IList<string> LogLevelTexts
        {
            get => _LogLevelTexts;
            set
            {
                _LogLevelTexts = value;
                RaisePropertyChanged(nameof(LogLevelTexts));
                RaisePropertyChanged(nameof(LogLevelText));
            }
        }

        /// <summary>
        /// Same -1 rule as the connection indexes. Setting it raises a change for LogLevelText too,
        /// which re-reads the list.
        /// </summary>
        public int LogLevelIndex
        {
            get => _LogLevelIndex;
            set
            {
                if (value != -1)
                {
                    _LogLevelIndex = value;
                    RaisePropertyChanged(nameof(LogLevelIndex));
                    RaisePropertyChanged(nameof(LogLevelText));
                }
            }
        }

        /// <summary>
        /// Whether the auto online/offline option is offered at all, read from the connection
        /// settings. IsConnectionModeAutoOnlineOfflineSet holds the user's choice.
        /// </summary>
        public bool IsConnectionModeAutoOnlineOfflineEnabled { get => _ConnectionSettingParam.AutoOnlineOfflineEnabled; }

        public bool IsConnectionModeAutoOnlineOfflineSet
        {
            get => _IsConnectionModeAutoOnlineOfflineSet;
            set
            {
                _IsConnectionModeAutoOnlineOfflineSet = value;
                RaisePropertyChanged(nameof(IsConnectionModeAutoOnlineOfflineSet));
            }
        }

        public bool CacheableFilesLocationInternal
        {
            get => _IsCacheableFilesLocationInternal;
            set
            {
                // Only a real change invokes the callback and notifies, so bound radio buttons
                // writing the same value again don't repeat it.
                if (_IsCacheableFilesLocationInternal != value)
                {
                    _IsCacheableFilesLocationInternal = value;
                    // The callback gets the external state. For example, setting internal to false
                    // sends true.
                    _CacheableFilesLocationClicked?.Invoke(!_IsCacheableFilesLocationInternal);
                    RaisePropertyChanged(nameof(CacheableFilesLocationInternal));
                    RaisePropertyChanged(nameof(CacheableFilesLocationExternal));
                }
            }
        }

        public bool CacheableFilesLocationExternal
        {
            get => !_IsCacheableFilesLocationInternal;
            set
            {
                // Stores the inverse of the value. Setting external to true writes false to the
                // internal field and sends true to the callback, the same as setting internal to
                // false.
                if (_IsCacheableFilesLocationInternal != !value)
                {
                    _IsCacheableFilesLocationInternal = !value;
                    _CacheableFilesLocationClicked?.Invoke(!_IsCacheableFilesLocationInternal);
                    RaisePropertyChanged(nameof(CacheableFilesLocationInternal));
                }
            }
        }

        public void SetConfigureZplButtonClicked(Action<object> configureZplButtonClicked)
        {
        }

        /// <summary>
        /// Passes this view model to the geocoded-address cache callback when one is set.
        /// </summary>
        private void OnDeleteGeocodedAddressesCacheCommand()
        {
            _DeleteGeocodedAddressesCacheClicked?.Invoke(this);
        }

        public RelayCommand DownloadCacheableImagesCommand { get; set; }
		private void OnDownloadCacheableImagesCommand()
		{
			_DownloadCacheableImagesClicked?.Invoke(this);
		}

        public bool IsDownloadCacheableImagesEnabled
        {
            // Read from the shared connection state manager on each get, so it is true in every
            // mode except Online. Nothing here raises a change when the mode changes.
            get => AldeLin.ConnectionStateManager.Inst.CurrentConnectionMode != CurrentConnectionMode.Online;
        }

        public RelayCommand TestRFIDButtonCommand { get; set; }

        private void OnTestRFIDButtonCommand()
        {
            // Reuses the configure-mode callback with -1, an index none of the five mode slots
            // use.
            _ConfigureBarcodeModeButtonClicked?.Invoke(-1);
        }

        public RelayCommand BarcodTestButtonCommand { get; set; }

        private void OnBarcodeTestButtonCommand()
        {
            _BarcodeTestClicked();
        }

        public bool IsBarcodeTestButtonEnabled { get; set; }

        /// <summary>
        /// IsBarcodeTestButtonEnabled has no notifying setter of its own, so this method sets it
        /// and raises the change.
        /// </summary>
        public void EnableBarcodTestButton(bool enable)
        {
            IsBarcodeTestButtonEnabled = enable;
            RaisePropertyChanged(nameof(IsBarcodeTestButtonEnabled));
        }

        /// <summary>
        /// PinSetupButtonLabel has a private setter, so this method is how the host changes it and
        /// notifies the view.
        /// </summary>
        public void SetPinSetupButtonLabel(string label)
        {
            PinSetupButtonLabel = label;
			RaisePropertyChanged(nameof(PinSetupButtonLabel));
		}

		private void OnPinSetupCommand()
        {
            _PinSetupClicked?.Invoke();
		}

		/// <summary>
		/// Releases the references this view model holds so it can't call back into the host after
		/// teardown.
		/// </summary>
		public override void Destroy()
        {
            // The base class is destroyed first, and the OnDestroy subscribers run after it.
            base.Destroy();
            OnDestroy?.Invoke();
            // Cleared after invoking, so a second Destroy call does not run the subscribers again.
            OnDestroy = null;
            // Commands are nulled so that bound views drop their references to these handlers.
            ResetDialogPreferencesCommand = null;
            DeleteCacheableImagesCommand = null;
            DownloadCacheableImagesCommand = null;
            DeleteGeocodedAddressesCacheCommand = null;
            DeleteFlowFiltersCommand = null;
            ConfigureBarcodeModeButtonCommand0 = null;
            ConfigureBarcodeModeButtonCommand1 = null;
            ConfigureBarcodeModeButtonCommand2 = null;
            ConfigureBarcodeModeButtonCommand3 = null;
            ConfigureBarcodeModeButtonCommand4 = null;
            TestRFIDButtonCommand = null;
            ShortcutSettingsCommand = null;
            PrinterConfigurationCommand = null;
            AutoOnlineOfflineCommand = null;
            ShowConnectionMonitorContextCommand = null;
            ShowConnectionMonitorTimeoutContextCommand = null;
            ShowLogLevelsCommand = null;
            ExportSettingsCommand = null;
            ImportSettingsCommand = null;
            ResetLocalCalendarCommand = null;
            BarcodTestButtonCommand = null;

            // Nulling the callbacks turns later invocations through ?. into no-ops.
            _ResetDialogClicked = null;
            _DeleteCacheableImagesClicked = null;
            _DownloadCacheableImagesClicked = null;
            _DeleteGeocodedAddressesCacheClicked = null;
            _DeleteFlowFiltersClicked = null;
            _ShortcutsClicked = null;
            _PrinterConfigurationClicked = null;
            _ExportAppDataClicked = null;
            _AutoOnlineOfflineClicked = null;
            _ConfigureBarcodeModeButtonClicked = null;
            _ShowConnectionMonitorClicked = null;
            _ShowConnectionMonitorTimeoutClicked = null;
            _ShowLogLevelsClicked = null;
            _ExportSettingsClicked = null;
            _ImportSettingsClicked = null;
            _BarcodeModeChanged = null;
            _CacheableFilesLocationClicked = null;
            _ResetCalendarClicked = null;
            _BarcodeTestClicked = null;
            _PinSetupClicked = null;
            PinSetupCommand = null;
        }

		#endregion Methods
	}
}
