/*
 * Shows the saved login configurations as a list, with the demo server entry moved to the end and
 * the current configuration preselected. Choosing a row records its name and closes the top-most
 * dialog. New, edit and import each open a full-height editor dialog on a copy of a configuration.
 * When that editor closes, the list is rebuilt, or after a save this dialog is hidden with the
 * saved name selected. Import first reads the file as a set of login configurations and, if that
 * fails, reads it as device settings.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Login
{
    public class LoginConfigurationListController : ControllerBase
    {
        private ILoginConfigurationListView _View;

        private List<LoginConfigurationRow> _Configurations;

        public string SelectedConfigName { get; private set; }

        public string CurrentLoginConfigName { get; private set; }

        public bool IsConfigurationEditorShown { get; private set; }

        public LoginConfigurationListController(ILoginConfigurationListView view, string currentLoginConfigName)
            : base(view)
        {
            _View = view;
            _View.Init(OnNewClicked, OnImportClicked, OnConfigSelected, OnConfigEditingClicked, MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles);
            // Must be set before SetConfigurations, which compares each name with it to mark the
            // selected row.
            CurrentLoginConfigName = currentLoginConfigName;

            SetConfigurations();
        }

        private void SetConfigurations()
        {
            // The list is rebuilt from the manager on every call, so calling it again after the
            // editor closes picks up added, renamed or deleted configurations.
            _Configurations = new List<LoginConfigurationRow>();

            LoginConfigurationRow currentConfigRow = null;
            // To be added at the end
            LoginConfigurationRow demoServerConfigRow = null;

            foreach (var name in LoginConfigurationManager.Instance.GetSortedNames())
            {
                var row = new LoginConfigurationRow();
                row.Name = name;

                var isRowHandled = false;

                // The demo row cannot be deleted and is held back from the loop's adds, then
                // appended afterwards. For sorted names A, Demo, B the list becomes A, B, Demo.
                if (name == LoginConfigurationHelper.DemoServerLoginConfigName)
                {
                    row.IsDeletable = false;
                    demoServerConfigRow = row;
                    isRowHandled = true;
                }

                // This is not an else branch, so the demo row can also be the selected one.
                if (name == CurrentLoginConfigName)
                {
                    row.IsSelected = true;
                    currentConfigRow = row;
                }

                if (!isRowHandled)
                {
                    _Configurations.Add(row);
                }
            }

            if (demoServerConfigRow != null)
            {
                _Configurations.Add(demoServerConfigRow);
            }

            _View.SetConfigurations(_Configurations);
            // If the current name is not in the list, for example when it is null, no row is
            // preselected.
            if (currentConfigRow != null)
            {
                _View.SelectedItem = currentConfigRow;
            }
        }

        private void OnConfigEditingClicked(string configName)
        {
            ShowLoginConfiguration(LoginConfigurationHelper.GetConfiguration(configName), false, null);
        }

        private void OnConfigSelected(string configName)
        {
            // The choice is stored before closing, so it can be read once this dialog is gone.
            SelectedConfigName = configName;
            MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, false);
        }

        internal List<ModalDialogButton> GetButtons()
        {
            return new List<ModalDialogButton>() { new ModalDialogButtonText(ModalDialogButtonType.Close) };
        }

        public void ShowLoginConfiguration(LoginConfiguration config, bool isFromImport, DeviceSettingsXML deviceSettingsXML)
        {
            // The editor gets a copy. The original config is still read in the close callback to
            // compare its name with the current configuration.
            var configCopy = new LoginConfiguration(config);

            var view = MNPlatform.Inst.ViewFactory.CreateLoginConfigurationView();
            var lcController = new LoginConfigurationController(view, configCopy, isFromImport, deviceSettingsXML);

            // The flag is cleared in the close callback's finally block, so it resets even if
            // rebuilding the list throws.
            IsConfigurationEditorShown = true;

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.LOGIN_CONFIG_TITLE, lcController, lcController.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, closed =>
            {
                try
                {
                    // After a save, the saved name becomes the selection and this list dialog is
                    // hidden without rebuilding the list.
                    if (lcController.ClosedType == LoginConfigurationEditorClosedType.Save)
                    {
                        SelectedConfigName = lcController.CurrentConfig.ConfigurationName;
                        MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
                        return;
                    }

                    // When the edited configuration was itself deleted and it was the current one,
                    // the selection falls back to the demo configuration, whose row is marked
                    // non-deletable.
                    if (!lcController.Copied && lcController.ClosedType == LoginConfigurationEditorClosedType.Delete)
                    {
                        if (CurrentLoginConfigName != null && config.ConfigurationName == CurrentLoginConfigName)
                        {
                            // If the current login config was deleted select the default one
                            CurrentLoginConfigName = LoginConfigurationHelper.DemoServerLoginConfigName;
                            SelectedConfigName = LoginConfigurationHelper.DemoServerLoginConfigName;
                        }
                    }
                    SetConfigurations();
                }
                finally
                {
                    IsConfigurationEditorShown = false;
                }
            }, false);
        }

        private void OnNewClicked()
        {
            var config = new LoginConfiguration();
            ShowLoginConfiguration(config, false, null);
        }

        private void OnImportClicked()
        {
            // An extension mismatch or a read failure is logged and shown as an error message.
            // Nothing is imported in that case.
            MNPlatform.Inst.FileOpenSaveHandler.Open(filePath =>
            {
                try
                {
                    FileOpenSaveHelper.CheckExtension(filePath, OpenFileType.MNLC_Xml, Strings.IMPORT_FAILED);

                    var loginConfigsXmlStream = MNPlatform.Inst.SystemFileHelper.ReadFileContentToMemStream(filePath);
                    Import(loginConfigsXmlStream);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    MNPlatform.Inst.MessageBoxHelper.ShowError(e.Message, null, this);
                }
            }, OpenFileType.MNLC_Xml, null);
        }

        /// <summary>
        /// Import login configuration(s) from the xml stream. First we try to import file as ImportedLoginConfigurationsXml.
        /// If that fails we import the file as DeviceSettingsXML.
        /// </summary>
        /// <param name="loginConfigsXmlStream">XML stream of login configuration(s)</param>
        public void Import(System.IO.MemoryStream loginConfigsXmlStream)
        {
            LoginConfiguration loginConfiguration;
            DeviceSettingsXML deviceSettingsXML = null;
            // If the multi-configuration format cannot be read, the same stream is tried as device
            // settings. Only a successful second parse opens the editor.
            try
            {
                loginConfiguration = ImportLoginConfigurations(loginConfigsXmlStream);
            }
            catch (Exception exception)
            {
                try
                {
                    // The first parse moved the stream's position, so it is rewound before the
                    // second reader starts.
                    loginConfigsXmlStream.Seek(0, System.IO.SeekOrigin.Begin);
                    deviceSettingsXML = DeviceSettingsXML.ReadFrom(loginConfigsXmlStream);
                    ShowLoginConfiguration(deviceSettingsXML.LoginConfiguration, true, deviceSettingsXML);
                }
                catch (Exception)
                {
                    // We show the exception from importing the login configuration as it is the more describing one
                    MNPlatform.Inst.MessageBoxHelper.ShowError(exception.Message, null, this);
                }

                return;
            }

            // On this path no device settings were read, so deviceSettingsXML is still null.
            ShowLoginConfiguration(loginConfiguration, true, deviceSettingsXML);
        }

        /// <summary>
        /// Imports login configuration(s) from the xml stream.
        /// </summary>
        /// <param name="loginConfigsXmlStream">XML stream of login configuration(s)</param>
        /// <returns>First imported login configuration</returns>
        private LoginConfiguration ImportLoginConfigurations(System.IO.MemoryStream loginConfigsXmlStream)
        {
            ImportedLoginConfigurationsXml loginConfigsXml = null;
            try
            {
                loginConfigsXml = ImportedLoginConfigurationsXml.ReadFrom(loginConfigsXmlStream);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            LoginConfiguration loginConfiguration = null;
            // Only the first configuration is returned, to be shown in the editor before it is
            // stored. Every later one goes straight to the manager through AddAndRenameIfNeeded.
            for (int i = 0; i < loginConfigsXml.LoginConfiguration.Count; i++)
            {
                var item = loginConfigsXml.LoginConfiguration[i];

                // Ignore unwanted properties in the imported configuration
                if (item.IsO365Auth)
                {
                    item.Username = "";
                    item.Password = "";
                    item.Domain = "";
                    item.O365UserID = string.Empty;
                }
                else
                {
                    item.O365TenantID = "";
                    item.O365AppID = "";
                    item.O365RedirectUri = "";
                    item.O365AppIDUri = "";
                    item.O365PIN = "";
                    item.O365UserID = "";
                }

                if (i == 0)
                {
                    loginConfiguration = item;
                }
                else
                {
                    // Entries after the first that have no name are given a default name built
                    // from their own contents before being stored.
                    if (string.IsNullOrEmpty(item.ConfigurationName))
                    {
                        item.ConfigurationName = LoginConfigurationHelper.CreateDefaultName(item);
                    }

                    LoginConfigurationManager.Instance.AddAndRenameIfNeeded(item);
                }
            }

            return loginConfiguration;
        }

        /// <summary>
        /// Destroys the view resources
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
