using System;
using System.IO;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The app settings' options not covered by the other settings tests: background synchronisation (set by the
    /// client in the stand-in's configuration) and its interval hold after the next start and run the synchroniser;
    /// automatic online/offline takes effect at the next login; the downloaded files are deleted by their action, and
    /// the stored answers by theirs.
    /// </summary>
    public class SettingsOptionsJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SettingsOptionsJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>
        /// Background synchronisation switched on with an interval of one minute, the change log's clean-up interval
        /// set to three days and the scanning focus moved to the next field after a scan: after the app starts anew and
        /// logs in the settings show them, and an offline change reaches the ERP on the synchroniser's timer.
        /// </summary>
        [Fact]
        public void TheOptionsChosenHoldAfterTheNextStartAndTakeEffect()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME options", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.BACKGROUND_SYNC_ENABLED + ": off", Screen.Dump());
            Assert.Contains("entry " + Strings.BACKGROUND_SYNC_INTERVAL + ": [5] (disabled)", Screen.Dump());
            Screen.Tap(Strings.BACKGROUND_SYNC_ENABLED);
            Assert.True(Screen.WaitForText("entry " + Strings.BACKGROUND_SYNC_INTERVAL + ": [5]\n"), Screen.Dump());
            Screen.Type(Strings.BACKGROUND_SYNC_INTERVAL, "1");
            Assert.Contains("entry " + Strings.CHANGELOG_CLEANUP_INTERVAL + ": [10]\n", Screen.Dump());
            Screen.Type(Strings.CHANGELOG_CLEANUP_INTERVAL, "3");
            Screen.Tap(Strings.HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TITLE);
            SettingsJobTests.Ok();

            LoginJobTests.RestartAndLogInAgain();
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.BACKGROUND_SYNC_ENABLED + ": on", Screen.Dump());
            Assert.Contains("entry " + Strings.BACKGROUND_SYNC_INTERVAL + ": [1]\n", Screen.Dump());
            Assert.Contains("entry " + Strings.CHANGELOG_CLEANUP_INTERVAL + ": [3]\n", Screen.Dump());
            Assert.Contains("switch " + Strings.HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TITLE + ": on", Screen.Dump());
            Assert.Equal(Barcode.BarcodeFocusBehavior.NextFieldAfterScan, Settings.BarcodeSettingsManager.Instance.Settings.FocusBehavior);
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            // the synchroniser runs a minute after the login: an offline change reaches the ERP with no user's step
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.EditDescription("1896-S", "Athens Desk, oak");
            Assert.Equal("Athens Desk", SyncJobTests.ServerDescription(_Server, "1896-S"));
            Assert.True(Screen.WaitFor(() => SyncJobTests.ServerDescription(_Server, "1896-S") == "Athens Desk, oak", 120000), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }

        /// <summary>
        /// Delete downloaded files: a card's picture kept on the device (downloaded to show it) is deleted on a yes.
        /// </summary>
        [Fact]
        public void TheDownloadedFilesAreDeleted()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME cached files", _Server.Port);
            Screen.Tap("Customer visits");
            Assert.True(Screen.WaitForText("C00040 Alpine Ski House"), Screen.Dump());
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("button: Photo"), Screen.Dump());
            Screen.Tap("Photo");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_BLOB_UPLOAD), Screen.Dump());
            Screen.Tap(Strings.MENU_BLOB_UPLOAD);
            ActivityHost.PickFile(PictureJobTests.WriteImage(200, 150));
            Assert.True(Screen.WaitForText("image: 200x150"), Screen.Dump());
            string cache = Path.Combine(Application.Context.FilesDir.AbsolutePath, SessionManager.Instance.FileHelper.GetCardImagesDir());
            Func<string[]> kept = () => Directory.GetFiles(cache).Where(f => Path.GetFileName(f) != "Index.xml").ToArray();
            Assert.NotEmpty(kept());

            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_APP_SETTINGS);
            Assert.True(Screen.WaitForText("label: " + Strings.SETTINGS_BARCODE_SCANNER_MODE), Screen.Dump());
            Screen.Tap(Strings.DELETE_CACHEABLE_FILES);
            Assert.True(Screen.WaitForText(Strings.QUESTION_DELETE_CACHEABLE_FILES), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Assert.Empty(kept());
            SettingsJobTests.Ok();
        }

        /// <summary>
        /// Delete stored answers: the offline data's refresh question at the login, answered No with Remember my answer,
        /// is not asked at the next login; after the stored answers are deleted in the settings it is asked again.
        /// </summary>
        [Fact]
        public void TheStoredAnswersAreDeleted()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME stored answers", _Server.Port);
            LogOutAndIn();
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.QUESTION_DIALOG_REMEMBER);
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            LogOutAndIn();
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.DoesNotContain(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH, Screen.Dump());

            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.QUESTION_DIALOG_RESET);
            Assert.True(Screen.WaitForText(Strings.QUESTION_DIALOG_ARE_YOU_SURE), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            SettingsJobTests.Ok();
            LogOutAndIn();
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
        }

        /// <summary>
        /// Automatic online/offline switched on: the monitoring interval no longer offers Never; the change asks for a
        /// new login and logs out; at the next login the mode is automatic and the settings show it; with the ERP out of
        /// reach a list opened warns of the lost connection and opens from the device, and the connection is found again
        /// when the ERP is back.
        /// </summary>
        [Fact]
        public void TheAutomaticConnectionModeTakesEffectAtTheNextLogin()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME automatic mode", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.CONNECTION_MODE_AUTO_ONLINE_OFFLINE + ": off", Screen.Dump());
            Screen.Tap(Strings.CONNECTION_MODE_AUTO_ONLINE_OFFLINE);
            // the monitoring never stops in the automatic mode
            Screen.Tap("10 " + Strings.TEXT_SECS);
            Assert.True(Screen.WaitForText("popup ModalMenuView"), Screen.Dump());
            Assert.DoesNotContain(Strings.CONN_MONITORING_INTERVAL_NEVER, Screen.Dump());
            Screen.Tap("10 " + Strings.TEXT_SECS);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.AUTO_ONLINE_OFFLINE_LOGIN_NEEDED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity && Screen.Dump().Contains("button: " + Strings.LOGIN_BUTTON)), Screen.Dump());

            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Inventory")), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.True(ConnectionStateManager.Inst.IsAutoOnlineOfflineMode);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.CONNECTION_MODE_AUTO_ONLINE_OFFLINE + ": on", Screen.Dump());
            Assert.Contains("button: 10 " + Strings.TEXT_SECS, Screen.Dump());
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            // the ERP out of reach: the monitor finds it so; a list opened warns of the lost connection and, answered
            // No, opens from the device
            _Server.Stop();
            Assert.True(Screen.WaitFor(() => ConnectionStateManager.Inst.DisplayedState == ConnDisplayedState.AttemptToReconnect), Screen.Dump());
            Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("row: Inventory | Items"), Screen.Dump());
            Screen.Tap("Items");
            Assert.True(Screen.WaitForText(Strings.RECONNECTION_WARNING), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: 1896-S Athens Desk"), Screen.Dump());
            Assert.Empty(Screen.Popups);
            // back in reach, the monitor finds the connection again
            _Server.Start();
            Assert.True(Screen.WaitFor(() => ConnectionStateManager.Inst.IsConnected, 60000), Screen.Dump());
        }

        private static void LogOutAndIn()
        {
            Screen.Tap("AppClose");
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitForText("button: " + Strings.LOGIN_BUTTON), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);
        }
    }
}
