/*
 * Builds a three-page settings view (barcode, general, camera), fills it from the values the
 * caller passes, and reads the user's choices back through the ISettingsView members. The
 * constructor creates the controls, then colours and scales them and groups the barcode-mode
 * buttons into parallel arrays. Init then copies values into the controls, stores the caller's
 * callbacks and selects the scanner mode. Clicks and switch changes go out through those stored
 * callbacks, and Destroy clears them. The selected scanner mode is held in one nullable index
 * shared by the radio-button handler, SetBarcodeScannerMode and GetBarcodeSettings, so Init must
 * run before any mode button changes state.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using Resco.UIElements;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.Barcode;

namespace AldeLin.Settings
{
    /// <summary>
    /// Overrides Destroy from its base so that the stored callbacks are released before the base
    /// class tears down.
    /// </summary>
    public class SettingForm : Utils.BackgroundWorkHelper.UserControlWithProgressBase, ISettingsView
    {
        /// <summary>
        /// InitializeComponent must run first, because every later step reads controls that are
        /// null until it has created them.
        /// </summary>
        public SettingForm()
        {
            InitializeComponent();
            
            ApplyResources();
            ApplyColors();
            ApplyScale();

            // The order of this array sets the mode index that gets reported. Position i is the
            // index passed to _BarcodeModeChanged and stored in
            // MNBarcodeSettings.SelectedBarcodeModeIndex. The Off button is deliberately left out,
            // and it maps to null.
            _BarcodeModeRadioButtons = new[]
            { 
                _BarcodeScannerModeRadioButton0, 
                _BarcodeScannerModeRadioButton1,
                _BarcodeScannerModeRadioButton2
            };

            // The configure-button array lines up index for index with _BarcodeModeRadioButtons.
            // Slot 0 is null because mode 0 has no configure button, and every reader of this
            // array checks for null before using an entry.
            _BarcodeModeConfigureButtons = new[] { null, _ConfigureBarcodeModeButton1, _ConfigureBarcodeModeButton2 };
        }


        #region ApplyScale

        /// <summary>
        /// Sizes and fonts come from the designer at 96 DPI and are scaled here by
        /// MNUserControl.Scale. Fonts are set directly because GetScaledSize only covers sizes. For
        /// example, a scale of 1.5 turns the 10pt tab font into 15pt.
        /// </summary>
        private void ApplyScale()
        {
            // Each element scaled here must be listed by name. An element added in the designer
            // but not listed here is not passed through ApplyLayout.
            _ConfigureBarcodeModeButton1.ApplyLayout();
            _ConfigureBarcodeModeButton2.ApplyLayout();
            _BarcodeScannerModeLabel.ApplyLayout();
            _ResetDialogPrefButton.ApplyLayout();

            // The toolbar and tab item sizes are scaled together so the tabs still fit. At a scale
            // of 2, the 238x26 toolbar becomes 476x52 and each 80x26 tab becomes 160x52.
            _TabControl.ToolbarSize = _TabControl.ToolbarSize.GetScaledSize();
            _TabPageBarcode.ApplyLayout();
            _TabPageBarcode.TabItem.CustomSize = _TabPageBarcode.TabItem.CustomSize.GetScaledSize();
            // Both the focused and the normal tab font are replaced, so the selected tab keeps the
            // same text size as the others.
            _TabPageBarcode.TabItem.FocusedFont = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);
            _TabPageBarcode.TabItem.Font = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);

            // The General page follows the same pattern as the Barcode page: the page layout, then
            // the tab item size and fonts, then its child elements.
            _TabPageOther.ApplyLayout();
            _TabPageOther.TabItem.CustomSize = _TabPageOther.TabItem.CustomSize.GetScaledSize();
            _TabPageOther.TabItem.FocusedFont = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);
            _TabPageOther.TabItem.Font = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);
            _ResetFlowFiltersButton.ApplyLayout();
            _DeleteCacheableFilesButton.ApplyLayout();
            _TxtBackgroundSynchInterval.ApplyLayout();
            _ConfigureZplButton.ApplyLayout();
            _ExportAppDataButton.ApplyLayout();
            _LblBackgroundSynch.ApplyLayout();
            _lblCleanUpInterval.ApplyLayout();
            _TxtCleanUpInterval.ApplyLayout();

            // The Camera page gets the same tab item treatment as the other two pages, then its
            // resolution fields are scaled.
            _TabPageCamera.ApplyLayout();
            _TabPageCamera.TabItem.CustomSize = _TabPageCamera.TabItem.CustomSize.GetScaledSize();
            _TabPageCamera.TabItem.FocusedFont = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);
            _TabPageCamera.TabItem.Font = new Font("Arial", 10 * MNUserControl.Scale, FontStyle.Bold);
            _PhotoSizelbl.ApplyLayout();
            _PhotoSizeWidth.ApplyLayout();
            _PhotoSizeHeight.ApplyLayout();
            _PhotoSizeX.ApplyLayout();
            _PhotoSizeDescription.ApplyLayout();

            // The Off button is scaled with the others even though it is kept out of
            // _BarcodeModeRadioButtons.
            _BarcodeScannerModeRadioButtonOff.ApplyLayout();
            _BarcodeScannerModeRadioButton0.ApplyLayout();
            _BarcodeScannerModeRadioButton1.ApplyLayout();
            _BarcodeScannerModeRadioButton2.ApplyLayout();

            _ShowToastMessagesCheckBox.ApplyLayout();
            _PlaySoundOnModificationCheckBox.ApplyLayout();
            _DisableVirtualKeyboardCheckBox.ApplyLayout();
            _EnableBGSyncCheckBox.ApplyLayout();
            _EnableShortcutCheckBox.ApplyLayout();
            _EnableAutoOnlineOfflineCheckBox.ApplyLayout();

            // The focus-behaviour label and its three radio buttons sit on the Barcode page below
            // the scanner modes.
            _FocusBehaviorLabel.ApplyLayout();
            _FocusBehaviorOffRadioButton.ApplyLayout();
            _FocusBehaviorNextFieldAfterScanRadioButton.ApplyLayout();
            _FocusBehaviorSmartScanningRadioButton.ApplyLayout();

            _ConnStateMonIntervalLbl.ApplyLayout();
            _ConnStateMonIntervalCmb.ApplyLayout();

            // The import and export buttons are scaled even when Init hides them.
            _ImportDeviceSettings.ApplyLayout();
            _ExportDeviceSettings.ApplyLayout();
        }

        #endregion

        #region Init

        /// <summary>
        /// Control values are written first and the callbacks stored afterwards, so most changes
        /// raised while filling the controls reach no caller. _BarcodeModeChanged is the exception:
        /// InitBarcodeScannerModeSetting runs last, and the callback is deliberately called by
        /// then.
        /// </summary>
        public void Init(
            BarcodeSettingParam barcodingInfo,
            bool showToastMessages,
            bool playSoundOnError,
            bool playSoundOnSuccess,
            bool playSoundOnMessage,
            bool useYourLocation,
            bool disableVirtualKeyboardCheckBox,
            int photoWidth,
            int photoHeight,
            bool closeWindowOnEnterEsc,
            bool shortcutEnabled,
            bool IsShortcutsSupported,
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
            Action pinSetupClicked)
        {
            // One check box stands for all the sounds on this form.
            bool playSoundOnModification = playSoundOnError || playSoundOnSuccess || playSoundOnMessage;
            // Sets all three focus-behaviour buttons from the stored setting before any other
            // control is filled.
            ShowScanningBehaviorSetting(barcodingInfo.Settings);
            _ShowToastMessagesCheckBox.Checked = showToastMessages;
            // Reading back loses the split between the three sounds. With error on and success and
            // message off, the switch is on, and PlaySoundOnError, PlaySoundOnSuccess and
            // PlaySoundOnMessage then all return true.
            _PlaySoundOnModificationCheckBox.Checked = playSoundOnModification;
            _DisableVirtualKeyboardCheckBox.Checked = disableVirtualKeyboardCheckBox;

            // This is stored before the background-sync switch is set on the next lines. Setting
            // that switch can raise OnEnableBGSyncCheckedChanged, which reads this field through
            // SetBackgroundSyncLabelColor.
            _ConnectionSettingParam = connectionSettings;
            // The photo size is kept as text in the boxes and parsed again only when
            // PictureSizeWidth or PictureSizeHeight is read.
            _PhotoSizeWidth.Text = photoWidth.ToString();
            _PhotoSizeHeight.Text = photoHeight.ToString();

            _EnableBGSyncCheckBox.Checked = connectionSettings.BackgroundSyncOn;
            // Checked and Enabled come from two separate flags, so a switch can show on while the
            // user cannot change it.
            _EnableBGSyncCheckBox.Enabled = connectionSettings.BackgroundSyncEnabled;
            // The intervals are shown as plain numbers. BGSyncInterval and
            // ChangeLogCleanUpInterval later return whatever text the box holds, unparsed.
            _TxtBackgroundSynchInterval.Text = connectionSettings.BackgroundSyncInterval.ToString();
            _TxtCleanUpInterval.Text = connectionSettings.ChangeLogCleanUpInterval.ToString();
            _EnableShortcutCheckBox.Checked = shortcutEnabled;
            // The settings' import and export buttons show only where the controller offers a target for them.
            _ImportDeviceSettings.Visible = _ExportDeviceSettings.Visible = isSettingsImportExportEnabled;

            // A background sync that is on but cannot be changed is shown as Indeterminate rather
            // than Checked. This tells the user the value is forced. The same rule applies to auto
            // online/offline below.
            if (!_EnableBGSyncCheckBox.Enabled && connectionSettings.BackgroundSyncOn)
                _EnableBGSyncCheckBox.CheckState = Resco.UIElements.CheckState.Indeterminate;

            // This must come after _ConnectionSettingParam is assigned, because
            // SetBackgroundSyncLabelColor reads BackgroundSyncIntervalEnabled from it.
            SetBackgroundSyncLabelColor();

            // Connection-state monitoring can only be locked or unlocked here. The label is greyed
            // to match the disabled combo box.
            _ConnStateMonIntervalCmb.Enabled = connectionSettings.ConnectionStateEnabled;
            _ConnStateMonIntervalLbl.ForeColor = connectionSettings.ConnectionStateEnabled ? Color.Black : SystemColors.GrayText;
            _EnableAutoOnlineOfflineCheckBox.Enabled = connectionSettings.AutoOnlineOfflineEnabled;
            _EnableAutoOnlineOfflineCheckBox.Checked = connectionSettings.AutoOnlineOfflineOn;

            if (!connectionSettings.AutoOnlineOfflineEnabled && connectionSettings.AutoOnlineOfflineOn)
                _EnableAutoOnlineOfflineCheckBox.CheckState = Resco.UIElements.CheckState.Indeterminate;

            // Each callback is stored as given. The click handlers check for null before calling,
            // except OnBarcodeScannerModeRadioButtonCheckedChanged, which calls
            // _BarcodeModeChanged directly.
            _BarcodeModeChanged = barcodeModeChanged;
            _ConfigureModeButtonClicked = configureBarcodeModeButtonClicked;
            _ResetDialogPrefButtonClicked = resetDialogPrefButtonClicked;
            _ResetFlowFiltersButtonClicked = deleteFlowFiltersButtonClicked;
            _ExportAppDataButtonClicked = exportAppDataButtonClicked;
            _AutoOnlineOfflineChanged = onAutoOnlineOfflineChanged;
            _ConfigurePrinterButtonClicked = configurePrinterButtonClicked;
            _DeleteCacheableFilesButtonClicked = deleteCacheableImagesClicked;
            _ExportSettingsButtonClicked = exportSettingsButtonClicked;
            _ImportSettingsButtonClicked = importSettingsButtonClicked;

            // This keeps a reference to the caller's list rather than a copy, so later changes to
            // that list show up here.
            _BarcodeModeRadioButtonInfos = barcodingInfo.RadioButtonInfos;
            // Pads the mode list to three entries so the loop in InitBarcodeScannerModeSetting can
            // use indices 0..2 without running past the list. This adds to the caller's list in
            // place, so the caller sees the padding too. A list with more than three entries would
            // index past the three radio buttons.
            while( _BarcodeModeRadioButtonInfos.Count < 3 )
            {
                // A padded entry is default-constructed. Its Title and IsVisible are then applied
                // to the spare radio button. For example, a two-entry list gains one entry, and
                // button 2 takes its text and visibility from that entry.
                _BarcodeModeRadioButtonInfos.Add( new BarcodeModeRadioButtonInfo() );
            }

            // A null index here selects the Off button when InitBarcodeScannerModeSetting runs.
            _SelectedBarcodeModeRadioButtonIndex = barcodingInfo.SelectedRadioButtonIndex;

            InitBarcodeScannerModeSetting();
        }

        /// <summary>
        /// The numbers passed here are the mode indices of the matching radio buttons, 1 and 2.
        /// </summary>
        private void OnConfigureBarcodeModeButton1Clicked(object sender, UIMouseEventArgs e)
        {
            // Passes the fixed mode index 1 for Character mode; the handler below passes 2 for the
            // Serial mode button.
            _ConfigureModeButtonClicked(1);
        }
        private void OnConfigureBarcodeModeButton2Clicked(object sender, UIMouseEventArgs e)
        {
            _ConfigureModeButtonClicked(2);
        }

        /// <summary>
        /// This handler is wired to all four scanner-mode radio buttons. It fires for the button
        /// being unchecked as well as the one being checked, so the callback can run more than once
        /// per user click. A null index means Off.
        /// </summary>
        private void OnBarcodeScannerModeRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // The sender is compared by reference, first against the Off button and then against
            // each entry of the mode array.
            if( sender == _BarcodeScannerModeRadioButtonOff )
            {
                _SelectedBarcodeModeRadioButtonIndex = null;
            }
            else
            {
                // A sender that matches none of the three entries leaves the previous index
                // unchanged, and that index is then reported again.
                for( var i = 0; i < _BarcodeModeRadioButtons.Length; i++ )
                {
                    if( _BarcodeModeRadioButtons[i] == sender )
                    {
                        // For example, the Serial mode button sits at position 2 of the array, so
                        // choosing it stores and reports index 2.
                        _SelectedBarcodeModeRadioButtonIndex = i;
                        break;
                    }
                }
            }

            // The callback is called without a null check. Init must have run before any radio
            // button changes state, and after Destroy a change would throw.
            _BarcodeModeChanged(_SelectedBarcodeModeRadioButtonIndex, false);
        }

        private void OnDeleteStoredAnswerButtonClicked(object sender, UIMouseEventArgs e)
        {
            // The form itself is passed as the argument. OnResetFlowFiltersButtonClicked,
            // OnConfigurePrinterButtonClicked and OnDeleteCacheableFilesButtonClicked do the same.
            if (_ResetDialogPrefButtonClicked != null)
            {
                _ResetDialogPrefButtonClicked(this);
            }
        }

        /// <summary>
        /// Programmatic checking here raises CheckedChanged, and that reaches _BarcodeModeChanged
        /// again. SetBarcodeScannerMode therefore also echoes back through the callback. The stored
        /// index must lie in 0..2 or the array lookup throws.
        /// </summary>
        private void ShowBarcodeModeRadioButtonsChecking()
        {
            if (_SelectedBarcodeModeRadioButtonIndex.HasValue)
            {
                // Index 1, for example, checks the Character mode button.
                _BarcodeModeRadioButtons[_SelectedBarcodeModeRadioButtonIndex.Value].Checked = true;
            }
            else
            {
                _BarcodeScannerModeRadioButtonOff.Checked = true;
            }
        }

        /// <summary>
        /// Init assigns the callbacks before calling this method. That order matters because
        /// checking a radio button here fires the handler, which calls _BarcodeModeChanged.
        /// </summary>
        private void InitBarcodeScannerModeSetting()
        {
            // The checked state is set before titles and visibility are applied, so the callback
            // fires while the buttons still show their designer text.
            ShowBarcodeModeRadioButtonsChecking();

            // After the padding in Init, the count is at least three, so all three buttons and
            // configure slots are visited.
            for( var i = 0; i < _BarcodeModeRadioButtonInfos.Count; i++ )
            {
                var buttonInfo = _BarcodeModeRadioButtonInfos[i];
                // The info list, the radio-button array and the configure-button array share the
                // same index, so entry i describes radio button i and configure button i.
                var radioButton = _BarcodeModeRadioButtons[i];
                radioButton.Text = buttonInfo.Title;
                radioButton.Visible = buttonInfo.IsVisible;

                var configureButton = _BarcodeModeConfigureButtons[i];
                if( configureButton == null ) continue;
                // Visibility and enabling come from separate flags, so a configure button can be
                // shown but disabled. SetBarcodeModeConfigurationEnabled changes only the enabled
                // state later.
                configureButton.Visible = buttonInfo.IsConfigurable;
                configureButton.Enabled = buttonInfo.IsConfigurationEnabled;
            }
        }

        /// <summary>
        /// Each call builds a new object. The mode index comes from the stored field rather than
        /// from the radio buttons, so it reflects whatever the last handler call or
        /// SetBarcodeScannerMode stored.
        /// </summary>
        public MNBarcodeSettings GetBarcodeSettings()
        {
            // Any state other than Off or Next field is read as SmartScanning. That includes no
            // button checked at all.
            return new MNBarcodeSettings()
            {
                FocusBehavior = _FocusBehaviorOffRadioButton.Checked ? BarcodeFocusBehavior.Off :
                                _FocusBehaviorNextFieldAfterScanRadioButton.Checked ? BarcodeFocusBehavior.NextFieldAfterScan :
                                                                          BarcodeFocusBehavior.SmartScanning,
                SelectedBarcodeModeIndex = _SelectedBarcodeModeRadioButtonIndex
            };
        }

        /// <summary>
        /// Reads the switch directly, so it returns the user's current choice rather than the value
        /// passed to Init.
        /// </summary>
        public bool ShowToastMessagesEnabled
        {
            get
            {
                return _ShowToastMessagesCheckBox.Checked;
            }
        }

        /// <summary>
        /// The nfcEnabled argument is accepted and not used in this form.
        /// </summary>
        public void SetBarcodeScannerMode(int? index, bool nfcEnabled, bool rfidEnabled)
        {
            // The index is stored before the buttons are updated, because
            // ShowBarcodeModeRadioButtonsChecking reads the field. A null index checks the Off
            // button.
            _SelectedBarcodeModeRadioButtonIndex = index;
            ShowBarcodeModeRadioButtonsChecking();
        }

        /// <summary>
        /// Index 0 has no configure button and is ignored. An index outside 0..2 throws.
        /// </summary>
        public void SetBarcodeModeConfigurationEnabled(int index, bool isEnabled)
        {
            // The index goes straight into the configure-button array, whose slots line up with
            // the mode indices.
            var configureButton = _BarcodeModeConfigureButtons[index];
            if (configureButton == null) return;

            configureButton.Enabled = isEnabled;
        }

        #endregion Init

        #region ApplyColors

        /// <summary>
        /// These colours replace the fixed colours set in the designer. Buttons take
        /// ButtonTitleBackground, and the three page panels take DialogBorder.
        /// </summary>
        private void ApplyColors()
        {
            _ConfigureBarcodeModeButton1.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _ConfigureBarcodeModeButton2.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _ResetDialogPrefButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _DeleteCacheableFilesButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _ResetFlowFiltersButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);

            // The panels use the same colour that SetTabPageColors gives the selected tab.
            _PanelBarcode.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            _PanelOther.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            _PanelCamera.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);

            _ConfigureZplButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _ExportAppDataButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);

            _ExportDeviceSettings.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _ImportDeviceSettings.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);

            // This paints the initial tab colours. The designer starts on index 1, the General
            // tab.
            SetTabPageColors(_TabControl.SelectedIndex);
        }

        /// <summary>
        /// Uses the index being switched to, not _TabControl.SelectedIndex, which still holds the
        /// old page while this event runs.
        /// </summary>
        private void OnTabControlSelectedIndexChanging(object sender, Resco.Controls.CommonControls.SelectionChaningEventArgs e)
        {
            SetTabPageColors(e.NewIndex);
        }

        /// <summary>
        /// Colours are driven from SelectedIndexChanging, using the incoming index, so the tab
        /// strip is repainted before the page switches. The selected tab gets the panel colour,
        /// which makes it blend into its page.
        /// </summary>
        private void SetTabPageColors(int selectedIndex)
        {
            // For example, switching to index 2 gives Camera the DialogBorder colour and gives
            // Barcode and General ButtonTitleBackground.
            for (int i = 0; i < _TabControl.TabPages.Count; i++)
            {
                _TabControl.TabPages[i].TabItem.BackColor = (i == selectedIndex) ? GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder) : GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            }
        }

        #endregion ApplyColors

        #region ISettingsView Members

        /// <summary>
        /// This returns the same switch value as the three sound properties further down.
        /// </summary>
        public bool PlaySoundOnModificationEnabled
        {
            get { return _PlaySoundOnModificationCheckBox.Checked; }
        }

        public bool DisableVirtualKeyboardEnabled
        {
            get { return _DisableVirtualKeyboardCheckBox.Checked; }
        }

        public bool UseYourLocationEnabled
        {
            // This form has no location control, so the value is always true.
            get { return true; }
        }

        /// <summary>
        /// int.Parse throws on empty or non-numeric text, and this form does no validation first.
        /// The same applies to the height and interval properties.
        /// </summary>
        public int PictureSizeWidth
        {
            get { return int.Parse(_PhotoSizeWidth.Text); }
        }

        public int PictureSizeHeight
        {
            // Same parsing as PictureSizeWidth: an empty or non-numeric height throws when read.
            get { return int.Parse(_PhotoSizeHeight.Text); }
        }

        public bool CloseWindowOnEnterEscEnabled
        {
            // There is no control for this setting on the form, so it always reads false.
            get { return false; }
        }

        public bool BGSyncEnabled
        {
            get { return _EnableBGSyncCheckBox.Checked; }
        }

        public string BGSyncInterval
        {
            // The text is returned unchanged. Any conversion or range check is left to the caller.
            get { return _TxtBackgroundSynchInterval.Text; }
        }
        public string ChangeLogCleanUpInterval
        {
            get { return _TxtCleanUpInterval.Text; }
        }

        public bool PlaySoundOnError
        {
            // Error, success and message all read the one switch, so the three properties always
            // agree.
            get { return _PlaySoundOnModificationCheckBox.Checked; }
        }

        public bool PlaySoundOnSuccess
        {
            get { return _PlaySoundOnModificationCheckBox.Checked; }
        }

        public bool PlaySoundOnMessage
        {
            get { return _PlaySoundOnModificationCheckBox.Checked; }
        }

        /// <summary>
        /// This form has no lists for the connection timeout and the log level, so both keep the
        /// index they were given.
        /// </summary>
        public void SetConnMonitoringTimeoutListAndIndex(List<string> connectionMonitoringTimeoutTexts, int index)
        {
            // The text list is not shown anywhere, and only the index is kept for the caller to
            // read back.
            ConnectionMonitoringTimeoutIndex = index;
        }

        public void SetLogLevelListAndIndex(List<string> logLevelTexts, int index)
        {
            LogLevelIndex = index;
        }

        /// <summary>
        /// Both indices are 0 until the matching Set method or setter runs.
        /// </summary>
        public int ConnectionMonitoringTimeoutIndex { get; set; }

        public int LogLevelIndex { get; set; }

        /// <summary>
        /// There is no calendar, barcode test or PIN setup on this form.
        /// </summary>
        public bool CalendarIntegrationEnabled
        {
            get { return false; }
            set { }
        }

        public void EnableBarcodTestButton(bool disable)
        {
        }

        public void SetPinSetupButtonLabel(string label)
        {
        }

        private void OnResetFlowFiltersButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_ResetFlowFiltersButtonClicked != null)
            {
                _ResetFlowFiltersButtonClicked(this);
            }
        }

        /// <summary>
        /// Export and import callbacks receive a null rectangle, so no anchor area is supplied from
        /// this form.
        /// </summary>
        private void OnExportAppDataButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_ExportAppDataButtonClicked != null)
            {
                // The null rectangle is passed even though the button has a screen position.
                _ExportAppDataButtonClicked(null);
            }
        }
        private void OnConfigurePrinterButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_ConfigurePrinterButtonClicked != null)
            {
                // The form itself is passed as the argument.
                _ConfigurePrinterButtonClicked(this);
            }
        }

        private void OnDeleteCacheableFilesButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_DeleteCacheableFilesButtonClicked != null)
            {
                _DeleteCacheableFilesButtonClicked(this);
            }
        }

        private void OnImportSettingsButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_ImportSettingsButtonClicked != null)
            {
                // The settings import and export callbacks get a null rectangle in the same way.
                _ImportSettingsButtonClicked(null);
            }
        }

        private void OnExportSettingsButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_ExportSettingsButtonClicked != null)
            {
                _ExportSettingsButtonClicked(null);
            }
        }

        /// <summary>
        /// This only mirrors the switch into ShortcutsEnabled. Init sets the switch before this
        /// handler has any caller to notify, and the onShortcutChanged argument is not stored.
        /// </summary>
        private void OnEnableShortcutCheckedChanged(object sender, EventArgs e)
        {
            ShortcutsEnabled = _EnableShortcutCheckBox.Checked;
        }

        /// <summary>
        /// Holds the switch state, copied in by OnEnableShortcutCheckedChanged. It can also be set
        /// from outside without moving the switch.
        /// </summary>
        public bool ShortcutsEnabled { get; set; }

        public void SetShowLastBgSynchErrorButtonClicked(Action del)
        {
        }

        /// <summary>
        /// Enabled on the interval box follows the switch directly, while colour and read-only
        /// state also take into account whether the switch is editable.
        /// </summary>
        private void OnEnableBGSyncCheckedChanged(object sender, EventArgs e)
        {
            // The box is disabled whenever the switch is off. SetBackgroundSyncLabelColor then
            // works out its colour and read-only state.
            _TxtBackgroundSynchInterval.Enabled = _EnableBGSyncCheckBox.Checked;
            SetBackgroundSyncLabelColor();
        }

        public bool NfcEnabled
        {
            // There is no NFC control on this form, so this always reads false.
            get { return false; }
        }

        /// <summary>
        /// Init's own assignment of Checked can raise this handler. Because the callback is stored
        /// later in Init, it is still null then and the change is not reported.
        /// </summary>
        private void OnEnableAutoOnlineOfflineCheckedChanged(object sender, EventArgs e)
        {
            if (_AutoOnlineOfflineChanged != null)
                _AutoOnlineOfflineChanged(_EnableAutoOnlineOfflineCheckBox.Checked);
        }

        /// <summary>
        /// DataSource is set before SelectedIndex so that the index refers to the new list.
        /// </summary>
        public void SetConnMonitoringListAndIndex(List<string> connMonitoringTexts, int connMonitoringIntervalSelectedIndex)
        {
            _ConnStateMonIntervalCmb.DataSource = connMonitoringTexts;
            _ConnStateMonIntervalCmb.SelectedIndex = connMonitoringIntervalSelectedIndex;
        }

        /// <summary>
        /// The interval is shown active only when sync is on and either the switch itself or the
        /// interval setting is editable. It is read-only when sync is off, or when both the switch
        /// and the interval are locked. For example, with sync on, the switch disabled and the
        /// interval enabled, the interval stays black and editable.
        /// </summary>
        private void SetBackgroundSyncLabelColor()
        {
            // One chained assignment gives the label and the interval box the same colour.
            _LblBackgroundSynch.ForeColor = 
                _TxtBackgroundSynchInterval.ForeColor = BGSyncEnabled && (_EnableBGSyncCheckBox.Enabled || _ConnectionSettingParam.BackgroundSyncIntervalEnabled) ? Color.Black : SystemColors.GrayText;

            // Sync on, with both the switch and the interval locked, gives a grey, read-only
            // interval.
            _TxtBackgroundSynchInterval.ReadOnly = BGSyncEnabled == false || (!_EnableBGSyncCheckBox.Enabled && _ConnectionSettingParam.BackgroundSyncIntervalEnabled == false);
        }

        #endregion ISettingsView Members

        /// <summary>
        /// Assigns all three buttons so that exactly the one matching the setting is checked. A
        /// value outside the enum leaves all three unchecked.
        /// </summary>
        private void ShowScanningBehaviorSetting(MNBarcodeSettings settings)
        {
            // Each button is assigned on its own. NextFieldAfterScan, for example, gives false,
            // true and false.
            _FocusBehaviorOffRadioButton.Checked = settings.FocusBehavior == BarcodeFocusBehavior.Off;
            _FocusBehaviorNextFieldAfterScanRadioButton.Checked = settings.FocusBehavior == BarcodeFocusBehavior.NextFieldAfterScan;
            _FocusBehaviorSmartScanningRadioButton.Checked = settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning;
        }
        /// <summary>
        /// Only the Enabled state of one button changes. Its Checked state, and therefore
        /// GetBarcodeSettings, is left as it is. Values outside the three cases are ignored.
        /// </summary>
        public void EnableFocusBehavior(BarcodeFocusBehavior behavior, bool enabled)
        {
            switch (behavior)
            {
                case BarcodeFocusBehavior.Off:
                    _FocusBehaviorOffRadioButton.Enabled = enabled;
                    return;
                case BarcodeFocusBehavior.NextFieldAfterScan:
                    _FocusBehaviorNextFieldAfterScanRadioButton.Enabled = enabled;
                    return;
                case BarcodeFocusBehavior.SmartScanning:
                    _FocusBehaviorSmartScanningRadioButton.Enabled = enabled;
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Only the chosen button is set. The other two are left to the shared designer Group,
        /// SmartScanning. A value outside the three cases leaves the buttons as they are.
        /// </summary>
        public void SetFocusBehavior(BarcodeFocusBehavior behavior)
        {
            switch (behavior)
            {
                case BarcodeFocusBehavior.Off:
                    _FocusBehaviorOffRadioButton.Checked = true;
                    return;
                case BarcodeFocusBehavior.NextFieldAfterScan:
                    _FocusBehaviorNextFieldAfterScanRadioButton.Checked = true;
                    return;
                case BarcodeFocusBehavior.SmartScanning:
                    _FocusBehaviorSmartScanningRadioButton.Checked = true;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Setting this only makes sense after SetConnMonitoringListAndIndex has given the combo
        /// box its list.
        /// </summary>
        public int ConnectionMonitoringIntervalIndex
        {
            set { _ConnStateMonIntervalCmb.SelectedIndex = value; }
            get { return _ConnStateMonIntervalCmb.SelectedIndex; }
        }
        /// <summary>
        /// Reads the switch directly. Indeterminate shows the forced value that Init set, but the
        /// result here is whatever Checked holds.
        /// </summary>
        public bool IsConnectionModeAutoOnlineOfflineSet
        {
            get { return _EnableAutoOnlineOfflineCheckBox.Checked; }
        }

        /// <summary>
        /// There is no location choice on this form, so the value is always true and anything
        /// assigned is discarded.
        /// </summary>
        public bool CacheableFilesLocationInternal
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Releasing the callbacks breaks references from this view back to the controller. Any
        /// event that fires afterwards will hit the null checks, or, for _BarcodeModeChanged,
        /// throw.
        /// </summary>
        public override void Destroy()
        {
            // Only the callbacks are cleared. _ConnectionSettingParam, the mode info list and the
            // control arrays stay in place.
            _ConfigureModeButtonClicked = null;
            _ResetDialogPrefButtonClicked = null;
            _ResetFlowFiltersButtonClicked = null;
            _DeleteCacheableFilesButtonClicked = null;
            _ConfigurePrinterButtonClicked = null;
            _BarcodeModeChanged = null;
            _ExportAppDataButtonClicked = null;
            _AutoOnlineOfflineChanged = null;
            _ImportSettingsButtonClicked = null;
            _ExportSettingsButtonClicked = null;

            // The callbacks are cleared before the base teardown, so events raised during it find
            // no callbacks.
            base.Destroy();
        }

        /// <summary>
        /// The callback fields are null before Init and after Destroy. Init sets them all in one
        /// block.
        /// </summary>
        Action<int> _ConfigureModeButtonClicked;
        Action<object> _ResetDialogPrefButtonClicked;
        Action<object> _ResetFlowFiltersButtonClicked;
        Action<object> _DeleteCacheableFilesButtonClicked;
        Action<object> _ConfigurePrinterButtonClicked;

        Action<MNRect> _ExportAppDataButtonClicked;

        /// <summary>
        /// Receives the mode index, or null for Off, together with a flag that every call in this
        /// form passes as false.
        /// </summary>
        Action<int?, bool> _BarcodeModeChanged;

        Action<bool> _AutoOnlineOfflineChanged;
        /// <summary>
        /// Null until Init. SetBackgroundSyncLabelColor reads it each time the background-sync
        /// switch changes.
        /// </summary>
        ConnectionSettingParam _ConnectionSettingParam;

        /// <summary>
        /// Null means Off, and 0 to 2 select the entry at that position in
        /// _BarcodeModeRadioButtons.
        /// </summary>
        int? _SelectedBarcodeModeRadioButtonIndex;
        /// <summary>
        /// This is the same list object the caller passed in, padded by Init to at least three
        /// entries.
        /// </summary>
        IList<BarcodeModeRadioButtonInfo> _BarcodeModeRadioButtonInfos;
        /// <summary>
        /// Built in the constructor with three entries; the Off button is not included.
        /// </summary>
        private UIRadioButton[] _BarcodeModeRadioButtons;
        /// <summary>
        /// Lines up index for index with _BarcodeModeRadioButtons, with null at slot 0.
        /// </summary>
        private UIButton[] _BarcodeModeConfigureButtons;

        Action<MNRect> _ExportSettingsButtonClicked;
        Action<MNRect> _ImportSettingsButtonClicked;
        #region Windows Form Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only when disposing is true. base.Dispose runs in both
            // cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Base disposal runs last, after this form's own components.
            base.Dispose(disposing);
        }
                
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._ConfigureBarcodeModeButton1 = new Resco.UIElements.UIButton();
            this._BarcodeScannerModeLabel = new Resco.UIElements.UILabel();
            this._ResetDialogPrefButton = new Resco.UIElements.UIButton();
            this._TabControl = new Resco.Controls.CommonControls.TabControl();
            this._TabPageBarcode = new Resco.Controls.CommonControls.TabPage();
            this._PanelBarcode = new Resco.UIElements.Controls.UIElementPanelControl();
            this._FocusBehaviorLabel = new Resco.UIElements.UILabel();
            this._ConfigureBarcodeModeButton2 = new Resco.UIElements.UIButton();
            this._TabPageOther = new Resco.Controls.CommonControls.TabPage();
            this._PanelOther = new Resco.UIElements.Controls.UIElementPanelControl();
            this._ResetFlowFiltersButton = new Resco.UIElements.UIButton();
            this._DeleteCacheableFilesButton = new Resco.UIElements.UIButton();
            this._TxtBackgroundSynchInterval = new Resco.UIElements.UITextBox();
            this._LblBackgroundSynch = new Resco.UIElements.UILabel();
            this._lblCleanUpInterval = new Resco.UIElements.UILabel();
            this._TxtCleanUpInterval = new Resco.UIElements.UITextBox();
            this._ConnStateMonIntervalLbl = new Resco.UIElements.UILabel();
            this._ConnStateMonIntervalCmb = new Resco.UIElements.UIComboBox();
            this._ConfigureZplButton = new Resco.UIElements.UIButton();
            this._ExportAppDataButton = new Resco.UIElements.UIButton();
            this._TabPageCamera = new Resco.Controls.CommonControls.TabPage();
            this._PanelCamera = new Resco.UIElements.Controls.UIElementPanelControl();
            this._PhotoSizelbl = new Resco.UIElements.UILabel();
            this._PhotoSizeWidth = new Resco.UIElements.UITextBox();
            this._PhotoSizeHeight = new Resco.UIElements.UITextBox();
            this._PhotoSizeX = new Resco.UIElements.UILabel();
            this._PhotoSizeDescription = new Resco.UIElements.UILabel();
            this._BarcodeScannerModeRadioButtonOff = new Resco.UIElements.UIRadioButton();
            this._BarcodeScannerModeRadioButton0 = new Resco.UIElements.UIRadioButton();
            this._BarcodeScannerModeRadioButton1 = new Resco.UIElements.UIRadioButton();
            this._FocusBehaviorOffRadioButton = new Resco.UIElements.UIRadioButton();
            this._FocusBehaviorNextFieldAfterScanRadioButton = new Resco.UIElements.UIRadioButton();
            this._FocusBehaviorSmartScanningRadioButton = new Resco.UIElements.UIRadioButton();
            this._BarcodeScannerModeRadioButton2 = new Resco.UIElements.UIRadioButton();
            this._ShowToastMessagesCheckBox = new Resco.UIElements.UISwitchButton();
            this._PlaySoundOnModificationCheckBox = new Resco.UIElements.UISwitchButton();
            this._DisableVirtualKeyboardCheckBox = new Resco.UIElements.UISwitchButton();
            this._EnableBGSyncCheckBox = new Resco.UIElements.UISwitchButton();
            this._EnableShortcutCheckBox = new Resco.UIElements.UISwitchButton();
            this._EnableAutoOnlineOfflineCheckBox = new Resco.UIElements.UISwitchButton();
            this._ImportDeviceSettings = new Resco.UIElements.UIButton();
            this._ExportDeviceSettings = new Resco.UIElements.UIButton();
            ((System.ComponentModel.ISupportInitialize)(this._TabControl)).BeginInit();
            this._TabControl.SuspendLayout();
            this._TabPageBarcode.SuspendLayout();
            this._PanelBarcode.SuspendElementLayout();
            this._TabPageOther.SuspendLayout();
            this._PanelOther.SuspendElementLayout();
            this._TabPageCamera.SuspendLayout();
            this._PanelCamera.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _ConfigureBarcodeModeButton1
            // 
            this._ConfigureBarcodeModeButton1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ConfigureBarcodeModeButton1.ForeColor = System.Drawing.Color.White;
            this._ConfigureBarcodeModeButton1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 58, 111, 0, 0, 151, 26);
            this._ConfigureBarcodeModeButton1.Name = "_ConfigureBarcodeModeButton1";
            this._ConfigureBarcodeModeButton1.TabIndex = 6;
            this._ConfigureBarcodeModeButton1.Tag = "SETTINGS_BARCODE_CONFIGURE";
            this._ConfigureBarcodeModeButton1.Text = "Configure...";
            this._ConfigureBarcodeModeButton1.Click += new Resco.UIElements.UIMouseEventHandler(this.OnConfigureBarcodeModeButton1Clicked);
            // 
            // _BarcodeScannerModeLabel
            // 
            this._BarcodeScannerModeLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 7, 9, 0, 0, 126, 15);
            this._BarcodeScannerModeLabel.Name = "_BarcodeScannerModeLabel";
            this._BarcodeScannerModeLabel.TabIndex = 2;
            this._BarcodeScannerModeLabel.Tag = "SETTINGS_BARCODE_SCANNER_MODE";
            this._BarcodeScannerModeLabel.Text = "Barcode scanner mode:";
            // 
            // _ResetDialogPrefButton
            // 
            this._ResetDialogPrefButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ResetDialogPrefButton.ForeColor = System.Drawing.Color.White;
            this._ResetDialogPrefButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 12, 8, 0, 222, 26);
            this._ResetDialogPrefButton.Name = "_ResetDialogPrefButton";
            this._ResetDialogPrefButton.TabIndex = 1;
            this._ResetDialogPrefButton.Tag = "QUESTION_DIALOG_RESET";
            this._ResetDialogPrefButton.Text = "Delete stored answers";
            this._ResetDialogPrefButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnDeleteStoredAnswerButtonClicked);
            // 
            // _TabControl
            // 
            this._TabControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this._TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._TabControl.Location = new System.Drawing.Point(0, 0);
            this._TabControl.Name = "_TabControl";
            this._TabControl.SelectedIndex = 1;
            this._TabControl.Size = new System.Drawing.Size(238, 320);
            this._TabControl.StretchBackgroundImage = true;
            this._TabControl.TabIndex = 0;
            this._TabControl.TabPages.Add(this._TabPageBarcode);
            this._TabControl.TabPages.Add(this._TabPageOther);
            this._TabControl.TabPages.Add(this._TabPageCamera);
            this._TabControl.Text = "_TabControl";
            this._TabControl.ToolbarSize = new System.Drawing.Size(238, 26);
            this._TabControl.SelectedIndexChanging += new Resco.Controls.CommonControls.SelectionChangingEventHandler(this.OnTabControlSelectedIndexChanging);
            // 
            // _TabPageBarcode
            // 
            this._TabPageBarcode.BackColor = System.Drawing.Color.White;
            this._TabPageBarcode.Controls.Add(this._PanelBarcode);
            this._TabPageBarcode.Location = new System.Drawing.Point(0, 0);
            this._TabPageBarcode.Name = "_TabPageBarcode";
            this._TabPageBarcode.Size = new System.Drawing.Size(238, 294);
            this._TabPageBarcode.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(164)))), ((int)(((byte)(227)))));
            this._TabPageBarcode.TabItem.CustomSize = new System.Drawing.Size(80, 26);
            this._TabPageBarcode.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._TabPageBarcode.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageBarcode.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageBarcode.TabItem.ForeColor = System.Drawing.Color.White;
            this._TabPageBarcode.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.Fixed;
            this._TabPageBarcode.TabItem.Name = "";
            this._TabPageBarcode.TabItem.StretchImage = true;
            this._TabPageBarcode.TabItem.Text = "Barcode";
            this._TabPageBarcode.Tag = "LIST_TOOLBAR_TITLE_BARCODE";
            // 
            // _PanelBarcode
            // 
            this._PanelBarcode.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._PanelBarcode.Children.Add(this._ConfigureBarcodeModeButton1);
            this._PanelBarcode.Children.Add(this._BarcodeScannerModeRadioButtonOff);
            this._PanelBarcode.Children.Add(this._BarcodeScannerModeLabel);
            this._PanelBarcode.Children.Add(this._BarcodeScannerModeRadioButton0);
            this._PanelBarcode.Children.Add(this._BarcodeScannerModeRadioButton1);
            this._PanelBarcode.Children.Add(this._FocusBehaviorLabel);
            this._PanelBarcode.Children.Add(this._FocusBehaviorOffRadioButton);
            this._PanelBarcode.Children.Add(this._FocusBehaviorNextFieldAfterScanRadioButton);
            this._PanelBarcode.Children.Add(this._FocusBehaviorSmartScanningRadioButton);
            this._PanelBarcode.Children.Add(this._BarcodeScannerModeRadioButton2);
            this._PanelBarcode.Children.Add(this._ConfigureBarcodeModeButton2);
            this._PanelBarcode.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PanelBarcode.Name = "_PanelBarcode";
            this._PanelBarcode.Size = new System.Drawing.Size(238, 294);
            // 
            // _FocusBehaviorLabel
            // 
            this._FocusBehaviorLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 7, 243, 0, 0, 134, 15);
            this._FocusBehaviorLabel.Name = "_FocusBehaviorLabel";
            this._FocusBehaviorLabel.TabIndex = 2;
            this._FocusBehaviorLabel.Tag = "SETTINGS_BARCODE_BEHAVIOR_MODE";
            this._FocusBehaviorLabel.Text = "Scanning focus behavior:";
            // 
            // _ConfigureBarcodeModeButton2
            // 
            this._ConfigureBarcodeModeButton2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ConfigureBarcodeModeButton2.ForeColor = System.Drawing.Color.White;
            this._ConfigureBarcodeModeButton2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 58, 175, 0, 0, 151, 26);
            this._ConfigureBarcodeModeButton2.Name = "_ConfigureBarcodeModeButton2";
            this._ConfigureBarcodeModeButton2.TabIndex = 6;
            this._ConfigureBarcodeModeButton2.Tag = "SETTINGS_BARCODE_CONFIGURE";
            this._ConfigureBarcodeModeButton2.Text = "Configure...";
            this._ConfigureBarcodeModeButton2.Click += new Resco.UIElements.UIMouseEventHandler(this.OnConfigureBarcodeModeButton2Clicked);
            // 
            // _TabPageOther
            // 
            this._TabPageOther.BackColor = System.Drawing.Color.White;
            this._TabPageOther.Controls.Add(this._PanelOther);
            this._TabPageOther.Location = new System.Drawing.Point(0, 0);
            this._TabPageOther.Name = "_TabPageOther";
            this._TabPageOther.Size = new System.Drawing.Size(238, 294);
            this._TabPageOther.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(164)))), ((int)(((byte)(227)))));
            this._TabPageOther.TabItem.CustomSize = new System.Drawing.Size(80, 26);
            this._TabPageOther.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._TabPageOther.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageOther.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageOther.TabItem.ForeColor = System.Drawing.Color.White;
            this._TabPageOther.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.Fixed;
            this._TabPageOther.TabItem.Name = "";
            this._TabPageOther.TabItem.StretchImage = true;
            this._TabPageOther.TabItem.Text = "General";
            this._TabPageOther.Tag = "SETTINGS_GENERAL";
            // 
            // _PanelOther
            // 
            this._PanelOther.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._PanelOther.Children.Add(this._ResetDialogPrefButton);
            this._PanelOther.Children.Add(this._ShowToastMessagesCheckBox);
            this._PanelOther.Children.Add(this._PlaySoundOnModificationCheckBox);
            this._PanelOther.Children.Add(this._DisableVirtualKeyboardCheckBox);
            this._PanelOther.Children.Add(this._ResetFlowFiltersButton);
            this._PanelOther.Children.Add(this._DeleteCacheableFilesButton);
            this._PanelOther.Children.Add(this._TxtBackgroundSynchInterval);
            this._PanelOther.Children.Add(this._LblBackgroundSynch);
            this._PanelOther.Children.Add(this._lblCleanUpInterval);
            this._PanelOther.Children.Add(this._TxtCleanUpInterval);
            this._PanelOther.Children.Add(this._EnableBGSyncCheckBox);
            this._PanelOther.Children.Add(this._EnableShortcutCheckBox);
            this._PanelOther.Children.Add(this._ConnStateMonIntervalLbl);
            this._PanelOther.Children.Add(this._ConnStateMonIntervalCmb);
            this._PanelOther.Children.Add(this._ConfigureZplButton);
            this._PanelOther.Children.Add(this._ExportAppDataButton);
            this._PanelOther.Children.Add(this._EnableAutoOnlineOfflineCheckBox);
            this._PanelOther.Children.Add(this._ImportDeviceSettings);
            this._PanelOther.Children.Add(this._ExportDeviceSettings);
            this._PanelOther.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PanelOther.Name = "_PanelOther";
            this._PanelOther.Size = new System.Drawing.Size(238, 294);
            // 
            // _ResetFlowFiltersButton
            // 
            this._ResetFlowFiltersButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ResetFlowFiltersButton.ForeColor = System.Drawing.Color.White;
            this._ResetFlowFiltersButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 94, 8, 0, 222, 26);
            this._ResetFlowFiltersButton.Name = "_ResetFlowFiltersButton";
            this._ResetFlowFiltersButton.TabIndex = 1;
            this._ResetFlowFiltersButton.Tag = "DELETE_FLOW_FILTERS";
            this._ResetFlowFiltersButton.Text = "Delete flow filters";
            this._ResetFlowFiltersButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnResetFlowFiltersButtonClicked);
            // 
            // _DeleteCacheableFilesButton
            // 
            this._DeleteCacheableFilesButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._DeleteCacheableFilesButton.ForeColor = System.Drawing.Color.White;
            this._DeleteCacheableFilesButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 53, 8, 0, 222, 26);
            this._DeleteCacheableFilesButton.Name = "_DeleteCacheableFilesButton";
            this._DeleteCacheableFilesButton.TabIndex = 1;
            this._DeleteCacheableFilesButton.Tag = "DELETE_CACHEABLE_FILES";
            this._DeleteCacheableFilesButton.Text = "Delete cacheable files";
            this._DeleteCacheableFilesButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnDeleteCacheableFilesButtonClicked);
            // 
            // _TxtBackgroundSynchInterval
            // 
            this._TxtBackgroundSynchInterval.CharacterCasing = Resco.UIElements.UITextBoxCharacterCasing.Normal;
            this._TxtBackgroundSynchInterval.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 608, 0, 0, 59, 26);
            this._TxtBackgroundSynchInterval.Name = "_TxtBackgroundSynchInterval";
            this._TxtBackgroundSynchInterval.TabIndex = 10;
            this._TxtBackgroundSynchInterval.Text = "300";
            // 
            // _LblBackgroundSynch
            // 
            this._LblBackgroundSynch.AutoSize = false;
            this._LblBackgroundSynch.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 566, 0, 0, 222, 49);
            this._LblBackgroundSynch.Name = "_LblBackgroundSynch";
            this._LblBackgroundSynch.TabIndex = 11;
            this._LblBackgroundSynch.Tag = "BACKGROUND_SYNC_INTERVAL";
            this._LblBackgroundSynch.Text = "Background synchronization interval (sec):";
            // 
            // _lblCleanUpInterval
            // 
            this._lblCleanUpInterval.AutoSize = false;
            this._lblCleanUpInterval.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 641, 0, 0, 222, 38);
            this._lblCleanUpInterval.Name = "_lblCleanUpInterval";
            this._lblCleanUpInterval.TabIndex = 12;
            this._lblCleanUpInterval.Tag = "CHANGELOG_CLEANUP_INTERVAL";
            this._lblCleanUpInterval.Text = "Change log clean-up interval (day):";
            // 
            // _TxtCleanUpInterval
            // 
            this._TxtCleanUpInterval.CharacterCasing = Resco.UIElements.UITextBoxCharacterCasing.Normal;
            this._TxtCleanUpInterval.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 674, 0, 0, 59, 26);
            this._TxtCleanUpInterval.Name = "_TxtCleanUpInterval";
            this._TxtCleanUpInterval.TabIndex = 13;
            this._TxtCleanUpInterval.Text = "10";
            // 
            // _ConnStateMonIntervalLbl
            // 
            this._ConnStateMonIntervalLbl.AutoSize = false;
            this._ConnStateMonIntervalLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 716, 0, 0, 222, 38);
            this._ConnStateMonIntervalLbl.Name = "_ConnStateMonIntervalLbl";
            this._ConnStateMonIntervalLbl.TabIndex = 16;
            this._ConnStateMonIntervalLbl.Tag = "CONN_MONITORING_INTERVAL";
            this._ConnStateMonIntervalLbl.Text = "Connection state monitoring interval:";
            // 
            // _ConnStateMonIntervalCmb
            // 
            this._ConnStateMonIntervalCmb.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 761, 0, 0, 222, 20);
            this._ConnStateMonIntervalCmb.Name = "_ConnStateMonIntervalCmb";
            this._ConnStateMonIntervalCmb.TabIndex = 17;
            // 
            // _ConfigureZplButton
            // 
            this._ConfigureZplButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ConfigureZplButton.ForeColor = System.Drawing.Color.White;
            this._ConfigureZplButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 176, 8, 0, 222, 26);
            this._ConfigureZplButton.Name = "_ConfigureZplButton";
            this._ConfigureZplButton.TabIndex = 16;
            this._ConfigureZplButton.Tag = "PRINT_PRINTER_CONFIGURATION";
            this._ConfigureZplButton.Text = "Printer configuration";
            this._ConfigureZplButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnConfigurePrinterButtonClicked);
            // 
            // _ExportAppDataButton
            // 
            this._ExportAppDataButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ExportAppDataButton.ForeColor = System.Drawing.Color.White;
            this._ExportAppDataButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 135, 8, 0, 222, 26);
            this._ExportAppDataButton.Name = "_ExportAppDataButton";
            this._ExportAppDataButton.TabIndex = 17;
            this._ExportAppDataButton.Tag = "EXPORT_APP_DATA";
            this._ExportAppDataButton.Text = "Export app data";
            this._ExportAppDataButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnExportAppDataButtonClicked);
            // 
            // _TabPageCamera
            // 
            this._TabPageCamera.BackColor = System.Drawing.Color.White;
            this._TabPageCamera.Controls.Add(this._PanelCamera);
            this._TabPageCamera.Location = new System.Drawing.Point(0, 0);
            this._TabPageCamera.Name = "_TabPageCamera";
            this._TabPageCamera.Size = new System.Drawing.Size(238, 294);
            this._TabPageCamera.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(164)))), ((int)(((byte)(227)))));
            this._TabPageCamera.TabItem.CustomSize = new System.Drawing.Size(80, 26);
            this._TabPageCamera.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._TabPageCamera.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageCamera.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this._TabPageCamera.TabItem.ForeColor = System.Drawing.Color.White;
            this._TabPageCamera.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.Fixed;
            this._TabPageCamera.TabItem.Name = "";
            this._TabPageCamera.TabItem.StretchImage = true;
            this._TabPageCamera.TabItem.Text = "Camera";
            this._TabPageCamera.Tag = "BARCODE_MODE_CAMERA";
            // 
            // _PanelCamera
            // 
            this._PanelCamera.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._PanelCamera.Children.Add(this._PhotoSizelbl);
            this._PanelCamera.Children.Add(this._PhotoSizeWidth);
            this._PanelCamera.Children.Add(this._PhotoSizeHeight);
            this._PanelCamera.Children.Add(this._PhotoSizeX);
            this._PanelCamera.Children.Add(this._PhotoSizeDescription);
            this._PanelCamera.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PanelCamera.Name = "_PanelCamera";
            this._PanelCamera.Size = new System.Drawing.Size(238, 294);
            // 
            // _PhotoSizelbl
            // 
            this._PhotoSizelbl.AutoSize = false;
            this._PhotoSizelbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 10, 0, 0, 113, 35);
            this._PhotoSizelbl.Name = "_PhotoSizelbl";
            this._PhotoSizelbl.TabIndex = 10;
            this._PhotoSizelbl.Tag = "SETTINGS_CAMERA_TEXT";
            this._PhotoSizelbl.Text = "Picture resolution:";
            this._PhotoSizelbl.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
            // 
            // _PhotoSizeWidth
            // 
            this._PhotoSizeWidth.CharacterCasing = Resco.UIElements.UITextBoxCharacterCasing.Normal;
            this._PhotoSizeWidth.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 133, 15, 0, 0, 40, 26);
            this._PhotoSizeWidth.Name = "_PhotoSizeWidth";
            this._PhotoSizeWidth.TabIndex = 11;
            this._PhotoSizeWidth.Text = "480";
            // 
            // _PhotoSizeHeight
            // 
            this._PhotoSizeHeight.CharacterCasing = Resco.UIElements.UITextBoxCharacterCasing.Normal;
            this._PhotoSizeHeight.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 192, 15, 0, 0, 40, 26);
            this._PhotoSizeHeight.Name = "_PhotoSizeHeight";
            this._PhotoSizeHeight.TabIndex = 12;
            this._PhotoSizeHeight.Text = "640";
            // 
            // _PhotoSizeX
            // 
            this._PhotoSizeX.AutoSize = false;
            this._PhotoSizeX.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 178, 10, 0, 0, 7, 35);
            this._PhotoSizeX.Name = "_PhotoSizeX";
            this._PhotoSizeX.TabIndex = 13;
            this._PhotoSizeX.Text = "X";
            this._PhotoSizeX.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
            // 
            // _PhotoSizeDescription
            // 
            this._PhotoSizeDescription.AutoSize = false;
            this._PhotoSizeDescription.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 10, 56, 5, 129, 223, 109);
            this._PhotoSizeDescription.Name = "_PhotoSizeDescription";
            this._PhotoSizeDescription.TabIndex = 14;
            this._PhotoSizeDescription.Tag = "SETTINGS_CAMERA_DESC";
            this._PhotoSizeDescription.Text = "This is the default resolution of picture.\r\nIf you can change the resolution in" +
                " Camera dialog, maybe this size will not take effect.";
            // 
            // _BarcodeScannerModeRadioButtonOff
            // 
            this._BarcodeScannerModeRadioButtonOff.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 27, 0, 0, 45, 28);
            this._BarcodeScannerModeRadioButtonOff.Name = "_BarcodeScannerModeRadioButtonOff";
            this._BarcodeScannerModeRadioButtonOff.TabIndex = 3;
            this._BarcodeScannerModeRadioButtonOff.Tag = "SETTINGS_BARCODE_SCANNER_MODE_OFF";
            this._BarcodeScannerModeRadioButtonOff.Text = "Off";
            this._BarcodeScannerModeRadioButtonOff.CheckedChanged += new System.EventHandler(this.OnBarcodeScannerModeRadioButtonCheckedChanged);
            // 
            // _BarcodeScannerModeRadioButton0
            // 
            this._BarcodeScannerModeRadioButton0.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 55, 0, 0, 107, 28);
            this._BarcodeScannerModeRadioButton0.Name = "_BarcodeScannerModeRadioButton0";
            this._BarcodeScannerModeRadioButton0.TabIndex = 4;
            this._BarcodeScannerModeRadioButton0.Tag = "SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC";
            this._BarcodeScannerModeRadioButton0.Text = "Device-specific";
            this._BarcodeScannerModeRadioButton0.CheckedChanged += new System.EventHandler(this.OnBarcodeScannerModeRadioButtonCheckedChanged);
            // 
            // _BarcodeScannerModeRadioButton1
            // 
            this._BarcodeScannerModeRadioButton1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 83, 0, 0, 113, 28);
            this._BarcodeScannerModeRadioButton1.Name = "_BarcodeScannerModeRadioButton1";
            this._BarcodeScannerModeRadioButton1.TabIndex = 5;
            this._BarcodeScannerModeRadioButton1.Tag = "SETTINGS_BARCODE_SCANNER_MODE_CHARACTER_MODE";
            this._BarcodeScannerModeRadioButton1.Text = "Character mode";
            this._BarcodeScannerModeRadioButton1.CheckedChanged += new System.EventHandler(this.OnBarcodeScannerModeRadioButtonCheckedChanged);
            // 
            // _FocusBehaviorOffRadioButton
            // 
            this._FocusBehaviorOffRadioButton.Group = "SmartScanning";
            this._FocusBehaviorOffRadioButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 261, 0, 0, 45, 28);
            this._FocusBehaviorOffRadioButton.Name = "_FocusBehaviorOffRadioButton";
            this._FocusBehaviorOffRadioButton.TabIndex = 3;
            this._FocusBehaviorOffRadioButton.Tag = "SETTINGS_BARCODE_SCANNER_MODE_OFF";
            this._FocusBehaviorOffRadioButton.Text = "Off";
            // 
            // _FocusBehaviorNextFieldAfterScanRadioButton
            // 
            this._FocusBehaviorNextFieldAfterScanRadioButton.Group = "SmartScanning";
            this._FocusBehaviorNextFieldAfterScanRadioButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 289, 0, 0, 135, 28);
            this._FocusBehaviorNextFieldAfterScanRadioButton.Name = "_FocusBehaviorNextFieldAfterScanRadioButton";
            this._FocusBehaviorNextFieldAfterScanRadioButton.TabIndex = 4;
            this._FocusBehaviorNextFieldAfterScanRadioButton.Tag = "SETTINGS_AUTO_NEXT_BARCODE_FIELD";
            this._FocusBehaviorNextFieldAfterScanRadioButton.Text = "Next field after scan";
            // 
            // _FocusBehaviorSmartScanningRadioButton
            // 
            this._FocusBehaviorSmartScanningRadioButton.Group = "SmartScanning";
            this._FocusBehaviorSmartScanningRadioButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 317, 0, 0, 112, 28);
            this._FocusBehaviorSmartScanningRadioButton.Name = "_FocusBehaviorSmartScanningRadioButton";
            this._FocusBehaviorSmartScanningRadioButton.TabIndex = 5;
            this._FocusBehaviorSmartScanningRadioButton.Tag = "SETTINGS_BARCODE_BEHAVIOR_MODE_SMART_SCANNING";
            this._FocusBehaviorSmartScanningRadioButton.Text = "Smart Scanning";
            // 
            // _BarcodeScannerModeRadioButton2
            // 
            this._BarcodeScannerModeRadioButton2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 32, 147, 0, 0, 91, 28);
            this._BarcodeScannerModeRadioButton2.Name = "_BarcodeScannerModeRadioButton2";
            this._BarcodeScannerModeRadioButton2.TabIndex = 5;
            this._BarcodeScannerModeRadioButton2.Tag = "SETTINGS_BARCODE_SCANNER_MODE_SERIAL_MODE";
            this._BarcodeScannerModeRadioButton2.Text = "Serial mode";
            this._BarcodeScannerModeRadioButton2.CheckedChanged += new System.EventHandler(this.OnBarcodeScannerModeRadioButtonCheckedChanged);
            // 
            // _ShowToastMessagesCheckBox
            // 
            this._ShowToastMessagesCheckBox.AutoSize = false;
            this._ShowToastMessagesCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 306, 8, 0, 222, 35);
            this._ShowToastMessagesCheckBox.Name = "_ShowToastMessagesCheckBox";
            this._ShowToastMessagesCheckBox.TabIndex = 7;
            this._ShowToastMessagesCheckBox.Tag = "SETTINGS_SHOW_TOAST_MESSAGES";
            this._ShowToastMessagesCheckBox.Text = "Show toast messages";
            // 
            // _PlaySoundOnModificationCheckBox
            // 
            this._PlaySoundOnModificationCheckBox.AutoSize = false;
            this._PlaySoundOnModificationCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 346, 8, 0, 222, 55);
            this._PlaySoundOnModificationCheckBox.Name = "_PlaySoundOnModificationCheckBox";
            this._PlaySoundOnModificationCheckBox.TabIndex = 8;
            this._PlaySoundOnModificationCheckBox.Tag = "SETTINGS_PLAY_SOUND_ON_MODIFICATION";
            this._PlaySoundOnModificationCheckBox.Text = "Play sound on modification";
            // 
            // _DisableVirtualKeyboardCheckBox
            // 
            this._DisableVirtualKeyboardCheckBox.AutoSize = false;
            this._DisableVirtualKeyboardCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 403, 8, 0, 222, 55);
            this._DisableVirtualKeyboardCheckBox.Name = "_DisableVirtualKeyboardCheckBox";
            this._DisableVirtualKeyboardCheckBox.TabIndex = 9;
            this._DisableVirtualKeyboardCheckBox.Tag = "SETTINGS_DISABLE_VIRTUAL_KEYBOARD";
            this._DisableVirtualKeyboardCheckBox.Text = "Disable virtual keyboard";
            // 
            // _EnableBGSyncCheckBox
            // 
            this._EnableBGSyncCheckBox.AutoSize = false;
            this._EnableBGSyncCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 493, 8, 0, 222, 61);
            this._EnableBGSyncCheckBox.Name = "_EnableBGSyncCheckBox";
            this._EnableBGSyncCheckBox.TabIndex = 7;
            this._EnableBGSyncCheckBox.Tag = "BACKGROUND_SYNC_ENABLED";
            this._EnableBGSyncCheckBox.Text = "Background synchronization";
            this._EnableBGSyncCheckBox.CheckedChanged += new System.EventHandler(this.OnEnableBGSyncCheckedChanged);
            // 
            // _EnableShortcutCheckBox
            // 
            this._EnableShortcutCheckBox.AutoSize = false;
            this._EnableShortcutCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 443, 8, 0, 222, 61);
            this._EnableShortcutCheckBox.Name = "_EnableShortcutCheckBox";
            this._EnableShortcutCheckBox.TabIndex = 15;
            this._EnableShortcutCheckBox.Tag = "SETTINGS_ENABLE_SHORTCUT";
            this._EnableShortcutCheckBox.Text = "Shortcuts";
            this._EnableShortcutCheckBox.CheckedChanged += new System.EventHandler(this.OnEnableShortcutCheckedChanged);
            // 
            // _EnableAutoOnlineOfflineCheckBox
            // 
            this._EnableAutoOnlineOfflineCheckBox.AutoSize = false;
            this._EnableAutoOnlineOfflineCheckBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 797, 8, 0, 222, 40);
            this._EnableAutoOnlineOfflineCheckBox.Name = "_EnableAutoOnlineOfflineCheckBox";
            this._EnableAutoOnlineOfflineCheckBox.TabIndex = 18;
            this._EnableAutoOnlineOfflineCheckBox.Tag = "CONNECTION_MODE_AUTO_ONLINE_OFFLINE";
            this._EnableAutoOnlineOfflineCheckBox.Text = "Auto Online/Offline";
            this._EnableAutoOnlineOfflineCheckBox.CheckedChanged += new System.EventHandler(this.OnEnableAutoOnlineOfflineCheckedChanged);
            // 
            // _ImportDeviceSettings
            // 
            this._ImportDeviceSettings.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ImportDeviceSettings.ForeColor = System.Drawing.Color.White;
            this._ImportDeviceSettings.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 217, 8, 0, 222, 26);
            this._ImportDeviceSettings.Name = "_ImportDeviceSettings";
            this._ImportDeviceSettings.TabIndex = 17;
            this._ImportDeviceSettings.Tag = "DEVICE_SETTINGS_IMPORT";
            this._ImportDeviceSettings.Text = "Import settings";
            this._ImportDeviceSettings.Click += new Resco.UIElements.UIMouseEventHandler(this.OnImportSettingsButtonClicked);
            // 
            // _ExportDeviceSettings
            // 
            this._ExportDeviceSettings.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._ExportDeviceSettings.ForeColor = System.Drawing.Color.White;
            this._ExportDeviceSettings.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Top, 8, 258, 8, 0, 222, 26);
            this._ExportDeviceSettings.Name = "_ExportDeviceSettings";
            this._ExportDeviceSettings.TabIndex = 17;
            this._ExportDeviceSettings.Tag = "DEVICE_SETTINGS_EXPORT";
            this._ExportDeviceSettings.Text = "Export settings";
            this._ExportDeviceSettings.Click += new Resco.UIElements.UIMouseEventHandler(this.OnExportSettingsButtonClicked);
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this._TabControl);
            this.Name = "SettingForm";
            this.Size = new System.Drawing.Size(238, 320);
            ((System.ComponentModel.ISupportInitialize)(this._TabControl)).EndInit();
            this._TabControl.ResumeLayout(false);
            this._TabPageBarcode.ResumeLayout(false);
            this._PanelBarcode.ResumeElementLayout(false);
            this._TabPageOther.ResumeLayout(false);
            this._PanelOther.ResumeElementLayout(false);
            this._TabPageCamera.ResumeLayout(false);
            this._PanelCamera.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #endregion

        /// <summary>
        /// Clicking this button calls the configure callback with index 1. It sits below the
        /// Character mode button.
        /// </summary>
        private Resco.UIElements.UIButton _ConfigureBarcodeModeButton1;
        /// <summary>
        /// This button is handled separately from the array and turns the stored index to null.
        /// </summary>
        private Resco.UIElements.UIRadioButton _BarcodeScannerModeRadioButtonOff;
        private Resco.UIElements.UILabel _BarcodeScannerModeLabel;
        /// <summary>
        /// Mode buttons 0, 1 and 2 are collected into _BarcodeModeRadioButtons in the constructor.
        /// Their designer text is replaced by the titles from Init.
        /// </summary>
        private Resco.UIElements.UIRadioButton _BarcodeScannerModeRadioButton0;
        private Resco.UIElements.UIRadioButton _BarcodeScannerModeRadioButton1;
        private Resco.UIElements.UIButton _ResetDialogPrefButton;
        /// <summary>
        /// Switch buttons like this one are read back through the ISettingsView properties rather
        /// than through stored copies.
        /// </summary>
        private Resco.UIElements.UISwitchButton _ShowToastMessagesCheckBox;
        /// <summary>
        /// The pages are added in the order Barcode, General, Camera, giving indices 0, 1 and 2.
        /// The designer selects index 1.
        /// </summary>
        private Resco.Controls.CommonControls.TabControl _TabControl;
        private Resco.Controls.CommonControls.TabPage _TabPageBarcode;
        private Resco.UIElements.Controls.UIElementPanelControl _PanelOther;
        private Resco.Controls.CommonControls.TabPage _TabPageOther;
        private Resco.UIElements.Controls.UIElementPanelControl _PanelBarcode;
        private Resco.UIElements.UISwitchButton _PlaySoundOnModificationCheckBox;
        private Resco.UIElements.UISwitchButton _DisableVirtualKeyboardCheckBox;
        private Resco.Controls.CommonControls.TabPage _TabPageCamera;
        private Resco.UIElements.Controls.UIElementPanelControl _PanelCamera;
        private Resco.UIElements.UILabel _PhotoSizelbl;
        /// <summary>
        /// The designer text of 480 here, and 640 for the height, is replaced by Init with the
        /// caller's photo size.
        /// </summary>
        private Resco.UIElements.UITextBox _PhotoSizeWidth;
        private Resco.UIElements.UITextBox _PhotoSizeHeight;
        private Resco.UIElements.UILabel _PhotoSizeX;
        private Resco.UIElements.UILabel _PhotoSizeDescription;
        private Resco.UIElements.UIButton _ResetFlowFiltersButton;
        private Resco.UIElements.UIButton _DeleteCacheableFilesButton;
        /// <summary>
        /// The designer value of 300 is replaced by Init. SetBackgroundSyncLabelColor sets this
        /// box's colour and read-only state.
        /// </summary>
        private Resco.UIElements.UITextBox _TxtBackgroundSynchInterval;
        private Resco.UIElements.UILabel _LblBackgroundSynch;
        private Resco.UIElements.UILabel _lblCleanUpInterval;
        /// <summary>
        /// The designer value of 10 is replaced by Init with ChangeLogCleanUpInterval.
        /// </summary>
        private Resco.UIElements.UITextBox _TxtCleanUpInterval;
        private Resco.UIElements.UISwitchButton _EnableBGSyncCheckBox;
        private Resco.UIElements.UISwitchButton _EnableShortcutCheckBox;
        private Resco.UIElements.UILabel _FocusBehaviorLabel;
        /// <summary>
        /// The three focus-behaviour buttons share the designer Group, SmartScanning, which keeps
        /// them apart from the scanner-mode buttons.
        /// </summary>
        private Resco.UIElements.UIRadioButton _FocusBehaviorOffRadioButton;
        private Resco.UIElements.UIRadioButton _FocusBehaviorNextFieldAfterScanRadioButton;
        private Resco.UIElements.UIRadioButton _FocusBehaviorSmartScanningRadioButton;
        private Resco.UIElements.UIRadioButton _BarcodeScannerModeRadioButton2;
        private Resco.UIElements.UIButton _ConfigureBarcodeModeButton2;
        private Resco.UIElements.UILabel _ConnStateMonIntervalLbl;
        /// <summary>
        /// The list is filled by SetConnMonitoringListAndIndex. The selection is exposed through
        /// ConnectionMonitoringIntervalIndex.
        /// </summary>
        private Resco.UIElements.UIComboBox _ConnStateMonIntervalCmb;
        /// <summary>
        /// Clicking this button calls the printer-configuration callback.
        /// </summary>
        private Resco.UIElements.UIButton _ConfigureZplButton;
        private Resco.UIElements.UIButton _ExportAppDataButton;
        private Resco.UIElements.UISwitchButton _EnableAutoOnlineOfflineCheckBox;
        /// <summary>
        /// The import and export buttons are shown or hidden together by Init.
        /// </summary>
        private Resco.UIElements.UIButton _ImportDeviceSettings;
        private Resco.UIElements.UIButton _ExportDeviceSettings;
    }
}
