using System;
using AldeLin.And.Native.Pages;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Views;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The login configurations job: a stored configuration is edited, copied and deleted in the configurations
    /// dialog of the login page, and the code's name checks refuse an empty or a taken name.
    /// </summary>
    public class LoginConfigurationJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public LoginConfigurationJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>Adds the configuration, then opens its editor from the configurations dialog.</summary>
        private void AddAndEdit(string name)
        {
            LoginJobTests.AddConfiguration(name, "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap(name);
            Screen.Tap(name + "/edit");
            Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": [" + name + "]"), Screen.Dump());
        }

        [Fact]
        public void ARenamedConfigurationShowsInTheListAndOnTheLoginPage()
        {
            AddAndEdit("ACME edit");
            Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME renamed");
            Screen.Tap(Strings.MENU_SAVE);

            // saving checks the login again and chooses the configuration: the dialogs close, the login page shows it
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Contains("button: ACME renamed", Screen.Dump());
            Assert.Null(LoginConfigurationManager.Instance.Get("ACME edit"));
            Assert.Equal("127.0.0.1:" + _Server.Port, LoginConfigurationManager.Instance.Get("ACME renamed").Server);
            Screen.Tap("ACME renamed");
            Assert.Contains("row: ACME renamed | edit", Screen.Dump());
            Assert.DoesNotContain("row: ACME edit", Screen.Dump());
        }

        [Fact]
        public void ACopyIsASecondConfigurationWithTheCopiedValues()
        {
            AddAndEdit("ACME original");
            Screen.Tap(Strings.SETTINGS_ACTIONS);
            Screen.Tap(Strings.COPY_BUTTON_TEXT);

            // the copy keeps the server's values and drops the name and the credentials
            Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": []"), Screen.Dump());
            Assert.Contains("entry " + Strings.LOGIN_SERVER + ": [127.0.0.1:" + _Server.Port + "]", Screen.Dump());
            Assert.Contains("entry " + Strings.LOGIN_USERNAME + ": []", Screen.Dump());
            Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME copy");
            Screen.Type(Strings.LOGIN_USERNAME, "ADMIN");
            Screen.Type(Strings.LOGIN_PASSWORD, "Admin#2026");
            Screen.Tap(Strings.MENU_SAVE);

            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Contains("button: ACME copy", Screen.Dump());
            var copy = LoginConfigurationManager.Instance.Get("ACME copy");
            Assert.Equal("127.0.0.1:" + _Server.Port, copy.Server);
            Assert.Equal("ERP", copy.Instance);
            Assert.NotNull(LoginConfigurationManager.Instance.Get("ACME original"));
        }

        [Fact]
        public void DeletingAsksAndRemovesTheConfiguration()
        {
            AddAndEdit("ACME delete");
            Screen.Tap(Strings.SETTINGS_ACTIONS);
            Screen.Tap(Strings.MENU_BLOB_DELETE);

            Assert.True(Screen.WaitForText(Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);

            // the editor closes to the list, which no longer holds it
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: ACME delete")), Screen.Dump());
            Assert.Contains("row: " + LoginConfigurationHelper.DemoServerLoginConfigName, Screen.Dump());
            Assert.Null(LoginConfigurationManager.Instance.Get("ACME delete"));
        }

        /// <summary>
        /// The connection modes: with the server gone the login opens the home menu from the device's copy of the
        /// configuration, the connection monitor reports the server missing (auto online/offline), and switches back
        /// when the server returns.
        /// </summary>
        [Fact]
        public void WithoutTheServerTheLoginWorksOfflineAndTheConnectionComesBack()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME server gone", _Server.Port);
            Screen.Press(Keycode.Back);
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity), Screen.Dump());

            _Server.Stop();
            try
            {
                Screen.Tap(Strings.LOGIN_BUTTON);
                // the data downloaded at the first login is kept: the user does not refresh it
                Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
                Screen.Tap(Strings.NO_BUTTON_TEXT);
                Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
                Assert.Equal(ConnectionMode.OnlineOffline, ConnectionStateManager.Inst.ConnectionMode);
                // the monitor sets the connection first and the state it displays after it
                Assert.True(Screen.WaitFor(() => !ConnectionStateManager.Inst.IsConnected
                    && ConnectionStateManager.Inst.DisplayedState == ConnDisplayedState.AttemptToReconnect),
                    "the monitor finds the server gone: " + ConnectionStateManager.Inst.DisplayedState);
            }
            finally
            {
                _Server.Start();
            }
            Assert.True(Screen.WaitFor(() => ConnectionStateManager.Inst.IsConnected
                && ConnectionStateManager.Inst.DisplayedState == ConnDisplayedState.Nothing),
                "the monitor finds the server back: " + ConnectionStateManager.Inst.DisplayedState);
        }

        /// <summary>
        /// Export and import: the device settings exported from a configuration's menu go to the share sheet, and the
        /// file picked with the list's Import button reads back into the editor, which saves it as a new configuration.
        /// </summary>
        [Fact]
        public void ExportedDeviceSettingsReadBackThroughImport()
        {
            try
            {
                string shared = ExportDeviceSettingsToPick("ACME export");
                Assert.EndsWith("DeviceSettings.xml", shared);

                Screen.Tap(Strings.MENU_IMPORT);
                // the editor opens on the imported configuration
                Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": [ACME export]"), Screen.Dump());
                Assert.Contains("entry " + Strings.LOGIN_SERVER + ": [127.0.0.1:" + _Server.Port + "]", Screen.Dump());
                Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME imported");
                Screen.Type(Strings.LOGIN_USERNAME, "ADMIN");
                Screen.Type(Strings.LOGIN_PASSWORD, "Admin#2026");
                Screen.Tap(Strings.MENU_SAVE);
                // saved, it takes the file's device settings the user keeps checked
                Assert.True(Screen.WaitForText("title: " + Strings.DEVICE_SETTINGS_IMPORT), Screen.Dump());
                Screen.Tap(Strings.OK_BUTTON_TEXT);

                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
                Assert.Contains("button: ACME imported", Screen.Dump());
                Assert.Equal("127.0.0.1:" + _Server.Port, LoginConfigurationManager.Instance.Get("ACME imported").Server);
            }
            finally
            {
                ActivityHost.ExternalIntent = null;
            }
        }

        /// <summary>
        /// The configuration's device settings exported from its menu (the host's share sheet takes the chooser and
        /// records the file); the device's file picker hands that file to the list's Import button. Returns its path.
        /// </summary>
        private string ExportDeviceSettingsToPick(string configName)
        {
            string shared = null;
            ActivityHost.ExternalIntent = (activity, intent, code) =>
            {
                if (intent.Action == global::Android.Content.Intent.ActionGetContent && shared != null)
                    ActivityHost.DeliverResult(activity, code, Result.Ok, new global::Android.Content.Intent().SetData(global::Android.Net.Uri.FromFile(new Java.IO.File(shared))));
                else
                    return false;
                return true;
            };
            AddAndEdit(configName);
            Screen.Tap(Strings.SETTINGS_ACTIONS);
            Screen.Tap(Strings.DEVICE_SETTINGS_EXPORT);
            int sharedBefore = ActivityHost.Shared.Count;
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Shared.Count > sharedBefore), Screen.Dump());
            shared = ActivityHost.Shared[sharedBefore].Data.Path.Substring("/files".Length);
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            return shared;
        }

        /// <summary>
        /// Device settings exported on a Windows CE device hold only that platform's sections: the configuration
        /// imported with them is saved, the message tells that nothing can be imported, and the editor closes.
        /// </summary>
        [Fact]
        public void DeviceSettingsOfAnotherPlatformImportNothingAndTheEditorCloses()
        {
            try
            {
                string shared = ExportDeviceSettingsToPick("ACME from CE");
                // the same file as a Windows CE device writes it
                var file = System.Xml.Linq.XDocument.Load(shared);
                file.Root.SetAttributeValue("Type", "WinCE");
                file.Save(shared);

                Screen.Tap(Strings.MENU_IMPORT);
                Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": [ACME from CE]"), Screen.Dump());
                Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME CE imported");
                Screen.Type(Strings.LOGIN_USERNAME, "ADMIN");
                Screen.Type(Strings.LOGIN_PASSWORD, "Admin#2026");
                Screen.Tap(Strings.MENU_SAVE);
                Assert.True(Screen.WaitForText(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT), Screen.Dump());
                Screen.Tap(Strings.OK_BUTTON_TEXT);

                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
                Assert.Contains("button: ACME CE imported", Screen.Dump());
            }
            finally
            {
                ActivityHost.ExternalIntent = null;
            }
        }

        [Fact]
        public void HelpOpensFromTheConfigurationEditor()
        {
            AddAndEdit("ACME help screen");
            Screen.Tap(Strings.MENU_HELP);

            Assert.True(Screen.WaitForText("title: " + Strings.MENU_HELP), Screen.Dump());
            Assert.Contains("label: " + Strings.HELP_LOGIN_SERVER, Screen.Dump());
            Assert.Contains("label: " + Strings.HELP_LOGIN_COMPANY, Screen.Dump());
        }

        [Fact]
        public void AnEmptyNameIsRefused()
        {
            LoginJobTests.AddConfiguration("  ", "127.0.0.1:" + _Server.Port, "Admin#2026");

            Assert.True(Screen.WaitForText(Strings.ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME), Screen.Dump());
            Assert.Equal("The login configuration name cannot be empty.", Strings.ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME);
        }

        [Fact]
        public void ATakenNameIsRefused()
        {
            LoginJobTests.AddConfiguration("ACME twice", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            LoginJobTests.AddConfiguration("acme TWICE ", "127.0.0.1:" + _Server.Port, "Admin#2026");

            Assert.True(Screen.WaitForText(Strings.ERROR_NEW_LOGIN_CONFIG_ALREADY_EXISTS), Screen.Dump());
        }
    }
}
