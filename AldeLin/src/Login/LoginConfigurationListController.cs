/*
 * Drives the login configuration picker. The controller fills the view with configuration names
 * and opens the editor dialog for a new, existing or imported configuration. It records the chosen
 * name in SelectedConfigName so the caller can read it after the dialog closes. Imports come from
 * a chosen file or a scanned QR code, and both paths end in ImportThread. ImportThread parses on a
 * background worker, then opens the editor on the first imported configuration while the rest go
 * straight to LoginConfigurationManager. _ImportHasBeenStarted and IsConfigurationEditorShown keep
 * a file import from starting while an import or the editor is in progress.
 */
using System;
using System.Text;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.RFID;
using System.IO;
using System.Collections.Generic;
using AldeLin.Utils.UI;
using AldeLin.Utils.Modal;

namespace AldeLin.Login
{
    /// <summary>
    /// Pairs the configuration to edit with the device settings it was read from. DeviceSettingsXML
    /// is null when the source parsed as a plain login configuration export.
    /// </summary>
    public class LoginConfigImportResult
    {
        public LoginConfiguration LoginConfiguration { get; private set; }
        public DeviceSettingsXML DeviceSettingsXML { get; private set; }

        public LoginConfigImportResult(LoginConfiguration loginConfiguration, DeviceSettingsXML deviceSettingsXml)
        {
            LoginConfiguration = loginConfiguration;
            DeviceSettingsXML = deviceSettingsXml;
        }
    }

    public class LoginConfigurationListController : ControllerBase, IBarcodeListener
    {
        ILoginConfigurationListView _View;

        /// <summary>
        /// Rows last handed to the view; SetConfigurations rebuilds this list from scratch.
        /// </summary>
        List<LoginConfigurationRow> _Configurations;
        /// <summary>
        /// Set when the user picks a row or saves in the editor, and set to the demo name when the
        /// current configuration is deleted; null until one of these happens.
        /// </summary>
        public string SelectedConfigName { get; private set; }
        /// <summary>
        /// Name the picker was opened with, used to mark the selected row. It switches to the demo
        /// name if that configuration is deleted in the editor.
        /// </summary>
        public string CurrentLoginConfigName { get; private set; }

        /// <summary>
        /// The view callbacks are wired before the list is filled, and CurrentLoginConfigName is
        /// assigned before SetConfigurations so the current row can be marked.
        /// </summary>
        public LoginConfigurationListController(ILoginConfigurationListView view, string currentLoginConfigName) : base(view)
        {
            _View = view;

            _View.Init(OnNewClicked, OnImportClicked, OnConfigSelected, OnConfigEditingClicked,
                       MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles,
                       MNPlatform.Inst.PlatformBehavior.IsLoginConfigFromQRCodeSupported,
                       OnImportFromQRClicked, GetEditIconPath());

            CurrentLoginConfigName = currentLoginConfigName;

            SetConfigurations();
        }

        private static string GetEditIconPath()
        {
            return IconFactory.Instance.GetAppImagePath(AppImageType.edit, IconViewType.DialogContent);
        }

        /// <summary>
        /// Keeps the manager's sorted order but moves the demo entry to the end and makes it
        /// non-deletable. For names [A, demo, B] the view gets [A, B, demo]. The row matching
        /// CurrentLoginConfigName, which may be the demo row, is marked and selected; if no name
        /// matches, nothing is selected.
        /// </summary>
        private void SetConfigurations()
        {
            _Configurations = new List<LoginConfigurationRow>();

            LoginConfigurationRow current = null;
            LoginConfigurationRow demo = null;

            foreach (var name in LoginConfigurationManager.Instance.GetSortedNames())
            {
                var row = new LoginConfigurationRow();
                row.Name = name;

                bool added = false;

                if (name == LoginConfigurationHelper.DemoServerLoginConfigName)
                {
                    row.IsDeletable = false;
                    demo = row;
                    added = true;
                }

                if (name == CurrentLoginConfigName)
                {
                    row.IsSelected = true;
                    current = row;
                }

                if (!added)
                {
                    _Configurations.Add(row);
                }
            }

            if (demo != null)
            {
                _Configurations.Add(demo);
            }

            _View.SetConfigurations(_Configurations);

            if (current != null)
            {
                _View.SelectedItem = current;
            }
        }

		void OnConfigEditingClicked(string configName)
		{
            ShowLoginConfiguration(LoginConfigurationHelper.GetConfiguration(configName), false, null);
		}

		/// <summary>
		/// Picking a row closes the picker; the caller then reads SelectedConfigName.
		/// </summary>
		void OnConfigSelected(string configName)
		{
            SelectedConfigName = configName;
            MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, false);
		}
        #region Buttons
        internal List<ModalDialogButton> GetButtons()
        {
            return new List<ModalDialogButton>
            {
                new ModalDialogButtonText(ModalDialogButtonType.Close)
            };
        }

        #endregion

        public bool IsConfigurationEditorShown { get; private set; }

        /// <summary>
        /// The editor receives an instance built from config through the LoginConfiguration
        /// constructor rather than config itself. Afterwards config is only read to compare its
        /// name with CurrentLoginConfigName.
        /// </summary>
        public void ShowLoginConfiguration(LoginConfiguration config, bool isFromImport, DeviceSettingsXML deviceSettingsXML)
        {
            var originalConfig = new LoginConfiguration(config);

            ILoginConfigurationView configView = MNPlatform.Inst.ViewFactory.CreateLoginConfigurationView();

            LoginConfigurationController lcController = new LoginConfigurationController(configView, originalConfig, isFromImport, deviceSettingsXML);

            // Set before the editor opens and cleared in the closed callback's finally block.
            // OnImportClicked therefore stays blocked while the editor is open, and becomes usable
            // again even if the callback throws.
            IsConfigurationEditorShown = true;
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(
            this,
            Strings.LOGIN_CONFIG_TITLE,
            lcController,
            lcController.GetButtons(),
            ModalDialogSize.FullHeight,
            modalDialogStyle: ModalDialogStyle.AldeLinBlue,
            closedCallback: (b) => {
            
                try
                {
                    // A save also ends the picker: the saved name becomes the selection and the
                    // picker dialog is hidden instead of refreshed.
                    if (lcController.ClosedType == LoginConfigurationEditorClosedType.Save)
                    {
                        SelectedConfigName = lcController.CurrentConfig.ConfigurationName;
                        MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
                    }
                    else
                    {
                        // Only a deletion of the configuration that was current, and not a copy
                        // made in the editor, moves the selection to the demo entry. In that case
                        // the icons are reloaded through a file helper for the demo configuration
                        // and the view gets the edit icon path again.
                        if (!lcController.Copied && lcController.ClosedType == LoginConfigurationEditorClosedType.Delete && CurrentLoginConfigName != null && config.ConfigurationName == CurrentLoginConfigName)
                        {
                            // the currently selected config has been deleted, so we use the demo as selected
                            CurrentLoginConfigName = LoginConfigurationHelper.DemoServerLoginConfigName;
                            SelectedConfigName = LoginConfigurationHelper.DemoServerLoginConfigName;

                            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper(LoginConfigurationManager.Instance.Get(CurrentLoginConfigName));
                            IconFactory.Instance.ClearState();
                            IconFactory.Instance.LoadOrCreateIcons(fileHelper, null);
                            _View.ResetEditIconPath(GetEditIconPath());
                        }
                        // Every other close, including cancel, rebuilds the list so changes made
                        // through the editor show up.
                        SetConfigurations();
                    }
                }
                finally
                {
                    IsConfigurationEditorShown = false;
                }
            });
        }

        void OnNewClicked()
        {
            ShowLoginConfiguration(new LoginConfiguration(), false, null);

        }

        #region Import
        /// <summary>
        /// The camera scan starts only after scanner initialization succeeds; on an initialization
        /// error the error is shown and no listener is registered. Scanned text arrives in
        /// OnBarcodeScannedByCamera.
        /// </summary>
        void OnImportFromQRClicked()
        {
            BarcodeHelper.InitializeCameraScanner(ex =>
            {
                if (ex != null)
                {
                	ErrorHelper.ShowError(ex);
                	return;
                }

                BarcodeManager.SetBarcodeListener(this);
                BarcodeManager.CameraReaderInstance.StartCameraScan(this, true);
            });
        }

        /// <summary>
        /// Ignores the click while a file dialog is open, an import is running or the editor is
        /// shown.
        /// </summary>
        void OnImportClicked()
        {
            if (MNPlatform.Inst.FileOpenSaveHandler.IsDialogVisible || _ImportHasBeenStarted  || IsConfigurationEditorShown)
            {
                return;
            }

            MNPlatform.Inst.FileOpenSaveHandler.Open(filePath =>
            {
                if (IsConfigurationEditorShown)
                {
                    // if the editor is shown when the filebrowser dialog returns, then
                    // we haven't any space where to show the result, and the config editor
                    // would insert the new config values to the actually opened config...
                    // so we ignore the result and it returns to the config editor of the actually opened config.
                    return;
                }

                StartImport(filePath);
            }, OpenFileType.MNLC_Xml, MNRect.Zero);
        }

        bool _ImportHasBeenStarted;

        /// <summary>
        /// Rejects a file with the wrong extension before any background work, and resets
        /// _ImportHasBeenStarted so the button works again.
        /// </summary>
        private void StartImport(string filePath)
        {
            _ImportHasBeenStarted = true;
            try
            {
                FileOpenSaveHelper.CheckExtension(filePath, OpenFileType.MNLC_Xml, Strings.IMPORT_FAILED);
            }
            catch (Exception e1)
            {
                Trace.LogError(e1);
                _ImportHasBeenStarted = false;
                MNPlatform.Inst.MessageBoxHelper.ShowError(e1.Message, null, this);
                return;
            }
            ImportThread(filePath, null);
        }

        /// <summary>
        /// Callers pass either a path or a stream; the file is read into memory on the worker only
        /// when no stream is given. The content is parsed first as a login configuration export. On
        /// any failure the stream is rewound, because the first parse may have advanced it, and the
        /// content is parsed as a device settings file. If that also throws, the exception reaches
        /// the completion callback.
        /// </summary>
        void ImportThread(string filePath, MemoryStream loginConfigsXmlStream)
        {

            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<LoginConfigImportResult>(
                _View,
                progressView =>
                {
                    progressView.ProgressMessage = Strings.PLEASE_WAIT;
                    if (loginConfigsXmlStream == null)
                    {
                        loginConfigsXmlStream = MNPlatform.Inst.SystemFileHelper.ReadFileContentToMemStream(filePath);
                    }

                    try
                    {
                        var config = ImportLoginConfigurations(loginConfigsXmlStream);
                        return new LoginConfigImportResult(config, null);
                    }
                    catch (Exception) // if it failed, we try to read a login configuration from a device settings file
                    {
                        loginConfigsXmlStream.Seek(0, SeekOrigin.Begin);
                        var settingsXML = DeviceSettingsXML.ReadFrom(loginConfigsXmlStream);
                        return new LoginConfigImportResult(settingsXML.LoginConfiguration, settingsXML);
                    }

                },
                (ex, loginConfigResult) =>
                {
                    // Cleared for both outcomes so another import can start. On success the editor
                    // opens with the import flag set and any device settings attached.
                    _ImportHasBeenStarted = false;
                    if (ex == null)
                    {
                        ShowLoginConfiguration(loginConfigResult.LoginConfiguration, true,
                                               loginConfigResult.DeviceSettingsXML);
                    }
                    else
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
                    }
                });
        }

        /// <summary>
        /// Entry point for content that is already loaded, such as scanned QR text. It skips the
        /// extension check and does not set _ImportHasBeenStarted, though its completion still
        /// clears it.
        /// </summary>
        public void Import(MemoryStream loginConfigsXmlStream)
        {
            ImportThread(null, loginConfigsXmlStream);
        }

        /// <summary>
        /// The first configuration is returned unsaved for the editor, and each later one is added
        /// to the manager at once, which may rename it. With three entries, one goes to the editor
        /// and two are added. Before this split, the fields of the unused authentication mode are
        /// emptied and the PIN is always cleared. An empty list returns null.
        /// </summary>
        LoginConfiguration ImportLoginConfigurations(MemoryStream loginConfigsXmlStream)
        {
            ImportedLoginConfigurationsXml loginConfigs;
            try
            {
                loginConfigs = ImportedLoginConfigurationsXml.ReadFrom(loginConfigsXmlStream);
            }
            catch (Exception)
            {
                throw;
            }

            LoginConfiguration lc = null;

            for (int i = 0; i < loginConfigs.LoginConfiguration.Count; ++i)
            {

                LoginConfiguration config = loginConfigs.LoginConfiguration[i];
                if (config.IsO365Auth)
                {
                    // should clear the business central username, password, domain
                    config.Username = "";
                    config.Password = "";
                    config.Domain = "";
                    config.O365UserID = string.Empty;
                }
                else
                {
                    // should clear the 365 parameters
                    config.O365TenantID = "";
                    config.O365AppID = "";
                    config.O365RedirectUri = "";
                    config.O365AppIDUri = "";
                    config.O365PIN = "";
                    config.O365UserID = "";
                }
                // should clear the PIN
                config.PIN = string.Empty;
                if (i == 0)
                {
                    lc = config;
                }
                else
                {
                    // An unnamed configuration gets the default name "Company (Username)".
                    if (string.IsNullOrEmpty(config.ConfigurationName))
                    {
                        config.ConfigurationName = LoginConfigurationHelper.CreateDefaultName(config);
                    }

                    LoginConfigurationManager.Instance.AddAndRenameIfNeeded(config);
                }
            }
            return lc;
        }

        #endregion

        #region Barcode listener implementation

        /// <summary>
        /// The scanned QR text is itself the configuration XML; it is encoded as UTF-8 into a new
        /// stream for the import path.
        /// </summary>
        void IBarcodeListener.OnBarcodeScannedByCamera(string qr)
        {
            Trace.LogDebug("Scanned login QR");
            Import(new MemoryStream(Encoding.UTF8.GetBytes(qr)));
        }

        /// <summary>
        /// Device scans and RFID events are ignored here; only camera scans trigger an import.
        /// </summary>
        void IBarcodeListener.OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
        }

        void IBarcodeListener.OnRFIDScanned(IList<RFIDReadItem> items)
        {
        }

        void IBarcodeListener.OnRFIDScanningStarted(Action proccesingStarted)
        {
        }

        void IBarcodeListener.OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
        }

        RFIDReaderConfig IBarcodeListener.GetRFIDReaderConfig()
        {
            // An RFID reader left on by the last login keeps its default mode (the list ignores its reads).
            return new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
        }

        #endregion

		#region implementation
		/// <summary>
		/// Clears the barcode listener registered by OnImportFromQRClicked and deinitializes the
		/// barcode manager.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			BarcodeManager.SetBarcodeListener(null);
			BarcodeHelper.DeinitializeBarcodeManager();
        }
        #endregion
    }
}
