using System;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// Shortcuts beyond the global ones: a key assigned in the shortcut view a list, a card or the synchronisation
    /// list opens from its menu runs that page's action when pressed there.
    /// </summary>
    public class ShortcutScopesJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ShortcutScopesJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The page's menu → Shortcuts: the action's row takes the key pressed; Close.</summary>
        private static void Assign(string action, Keycode key)
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Screen.Tap("MainMenu");
            Assert.True(Screen.WaitForText("popup ModalMenuView", 10000), Screen.Dump());
            Screen.Tap(Strings.MENU_SHORTCUT);
            Assert.True(Screen.WaitForText("title: " + Strings.MENU_SHORTCUT), Screen.Dump());
            Screen.Tap(action);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            Screen.Press(key);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && Screen.Dump().Contains("label: " + key)), Screen.Dump());
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }

        /// <summary>
        /// A list's Refresh key reads the list again (another user's change shows); on a card, a toolbar field's key
        /// (Raise credit limit) runs its page function in the stand-in and the card's Refresh key shows it with another
        /// user's change; offline, the synchronisation list's Dismiss all key reverts the waiting edit, uploading nothing.
        /// </summary>
        [Fact]
        public void KeysAssignedOnAListACardAndTheSyncListRunTheirActions()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME shortcut scopes", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.SETTINGS_ENABLE_SHORTCUT);
            SettingsJobTests.Ok();

            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Assign(Strings.MENU_REFRESH, Keycode.F6);
            ListJobTests.SetCityOnTheServer(_Server, "C00040", "Aspen");
            Screen.Press(Keycode.F6);
            Assert.True(Screen.WaitForText("row: C00040 Alpine Ski House | Aspen"), Screen.Dump());

            // on the card: Refresh (a card action) reads the card again; Raise credit limit (a toolbar field) runs it
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("row: Contact | Tom Hall"), Screen.Dump());
            Assign(Strings.MENU_REFRESH, Keycode.F7);
            Assign("Raise credit limit", Keycode.F8);
            Screen.Press(Keycode.F8);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.FUNCTION_CALL_QUESTION, "Raise credit limit")), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Toast.Shown.Contains("The credit limit of C00040 is now 8300.25.")), string.Join(" / ", Toast.Shown));
            Assert.True(Screen.WaitFor(() => CardMoreData.CustomerValue(_Server, "C00040", "Credit_Limit_LCY") == "8300.25"),
                CardMoreData.CustomerValue(_Server, "C00040", "Credit_Limit_LCY"));
            ListJobTests.SetCityOnTheServer(_Server, "C00040", "Vail");
            Screen.Press(Keycode.F7);
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("row: City | Vail") && Screen.Dump().Contains("row: Credit Limit (LCY) | 8,300.25")), Screen.Dump());

            // offline, an item's edit waits on the synchronisation list; its Dismiss all key reverts it
            Screen.Tap("Close");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Screen.Tap("Close");
            Assert.True(Screen.WaitForText("row: Sales"), Screen.Dump());
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.EditDescription("1896-S", "Athens Desk, oak");
            SyncJobTests.OpenSynchronization("row: Items: 1896-S Athens Desk, oak | Description : Athens Desk -> Athens Desk, oak");
            Assign(Strings.SYNCH_LIST_TOOLBAR_DISMISS_ALL, Keycode.F9);
            Screen.Press(Keycode.F9);
            Assert.True(Screen.WaitForText(Strings.SYNC_REVERT_ALL_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Items:")), Screen.Dump());
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.Equal("Athens Desk", SyncJobTests.ServerDescription(_Server, "1896-S"));
        }
    }
}
