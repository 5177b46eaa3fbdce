using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The app settings of the home's main menu: the general options hold after the next start; the actions run.
    /// </summary>
    public class SettingsJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SettingsJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        internal static void Ok()
        {
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            // a changed setting that needs the pages closed (shortcuts, the files' storage) closes them under the progress
            LoginJobTests.WaitForTheStartUp();
        }

        /// <summary>
        /// The sound on changes and the connection monitoring interval chosen in the settings are saved with the login
        /// and show again after the app starts anew; the monitor runs at the new interval.
        /// </summary>
        [Fact]
        public void TheOptionsChosenHoldAfterTheNextStart()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME settings", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.SETTINGS_PLAY_SOUND_ON_MODIFICATION + ": off", Screen.Dump());
            Screen.Tap(Strings.SETTINGS_PLAY_SOUND_ON_MODIFICATION);
            // the interval's button shows the one chosen and offers the others
            Screen.Tap(IntervalShown());
            Assert.True(Screen.WaitForText("popup ModalMenuView"), Screen.Dump());
            Screen.Tap("60 " + Strings.TEXT_SECS);
            Assert.True(Screen.WaitFor(() => IntervalShown() == "60 " + Strings.TEXT_SECS), Screen.Dump());
            Ok();
            Assert.Equal(60, SessionManager.Instance.SettingsByLogin.LoadSettingInt("ConnMonitoringInterval", -1));
            Assert.Equal(60, WebService.ConnectionStateMonitor.Instance.IntervalSec);

            LoginJobTests.RestartAndLogInAgain();
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.SETTINGS_PLAY_SOUND_ON_MODIFICATION + ": on", Screen.Dump());
            Assert.Equal("60 " + Strings.TEXT_SECS, IntervalShown());
        }

        /// <summary>The button after the connection monitoring interval's label.</summary>
        private static string IntervalShown()
        {
            var lines = Screen.Dump().Split('\n').Select(l => l.Trim()).ToList();
            return lines[lines.IndexOf("label: " + Strings.CONN_MONITORING_INTERVAL) + 1].Substring("button: ".Length);
        }

        /// <summary>
        /// The actions: the flow filters and the stored answers are deleted on a yes; the app data export writes the
        /// code's AldeLin.zip with the login's database and hands it to the device.
        /// </summary>
        [Fact]
        public void TheActionsDeleteAndExport()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME settings actions", _Server.Port);
            BarcodeJobTests.OpenSettings();

            Screen.Tap(Strings.DELETE_FLOW_FILTERS);
            Assert.True(Screen.WaitForText(Strings.QUESTION_DELETE_FLOW_FILTERS), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());

            Screen.Tap(Strings.QUESTION_DIALOG_RESET);
            Assert.True(Screen.WaitForText(Strings.QUESTION_DIALOG_ARE_YOU_SURE), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());

            lock (ActivityHost.Shared) ActivityHost.Shared.Clear();
            Screen.Tap(Strings.EXPORT_APP_DATA);
            string zip = null;
            Assert.True(Screen.WaitFor(() => (zip = Directory.GetFiles(Environment.GetEnvironmentVariable("ALDELIN_ANDROID_ROOT"), "AldeLin.zip", SearchOption.AllDirectories)
                .FirstOrDefault(f => f.Contains(Path.DirectorySeparatorChar + "temp" + Path.DirectorySeparatorChar))) != null
                && ActivityHost.Shared.Count == 1), Screen.Dump());
            using (var archive = ZipFile.OpenRead(zip))
                Assert.NotEmpty(archive.Entries);
            Ok();
        }

        /// <summary>
        /// The app lock (a login whose password is not saved): the login asks for the password on the lock screen; a
        /// wrong one is refused by the server with the code's message, the right one logs in; later the main menu's lock
        /// shows the lock screen again and the password unlocks it to the home menu.
        /// </summary>
        [Fact]
        public void TheLockAsksForThePasswordAtTheLoginAndFromTheMenu()
        {
            LogInWithTheLock("ACME lock", _Server.Port);
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.LOCK);
            Unlock("Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Screen.Dump().Contains("row: Sales")), Screen.Dump());
        }

        /// <summary>A login whose password is not saved: the lock screen asks for it, a wrong one first.</summary>
        internal static void LogInWithTheLock(string name, int port)
        {
            LoginJobTests.AddConfiguration(name, "127.0.0.1:" + port, "Admin#2026", savePassword: false);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);
            Unlock("wrong");
            Assert.True(Screen.WaitForText(Strings.ERROR_LOGIN_AUTHENTICATION), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Unlock("Admin#2026");
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.AnswerThePinOffer();
            LoginJobTests.WaitForTheStartUp();
        }

        internal static void Unlock(string password)
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && Screen.Dump().Contains("label: " + Strings.PIN_ENTER_PASSWORD)), Screen.Dump());
            Screen.Type(Strings.PIN_ENTER_PASSWORD, password);
            Screen.Tap(Strings.PIN_UNLOCK);
        }

        /// <summary>
        /// Shortcuts: switched on in the app settings, the settings menu offers them; the Lock action takes the key
        /// pressed for it, and that key then locks the app from the home menu.
        /// </summary>
        [Fact]
        public void AShortcutKeyRunsItsAction()
        {
            LogInWithTheLock("ACME shortcut", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.SETTINGS_ENABLE_SHORTCUT);
            Ok();
            Assert.True(SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShortcutEnabled", false));

            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_SETTINGS);
            Screen.Tap(Strings.MENU_SHORTCUT);
            Assert.True(Screen.WaitForText("title: " + Strings.MENU_SHORTCUT), Screen.Dump());
            Screen.Tap("Lock");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            Screen.Press(global::Android.Views.Keycode.F5);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && Screen.Dump().Contains("label: F5")), Screen.Dump());
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            Screen.Press(global::Android.Views.Keycode.F5);
            Unlock("Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Screen.Dump().Contains("row: Sales")), Screen.Dump());
        }
    }
}
