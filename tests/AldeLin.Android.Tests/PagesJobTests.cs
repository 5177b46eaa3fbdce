using System;
using System.Linq;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The pages container's jobs: each page's title bar, toolbar and main menu, and what the menus reach.
    /// </summary>
    public class PagesJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public PagesJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The login, then the pages' start-up actions end (they run as the one background work a time allows).</summary>
        private void LogIn(string configuration)
        {
            LogIn(configuration, _Server.Port);
        }

        private static void LogIn(string configuration, int port)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, port);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("label: " + Strings.PLEASE_WAIT)), Screen.Dump());
        }

        private void OpenCustomers(string configuration)
        {
            OpenCustomers(configuration, _Server.Port);
        }

        internal static void OpenCustomers(string configuration, int port)
        {
            LogIn(configuration, port);
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
        }

        [Fact]
        public void AListShowsItsTitleToolbarAndMainMenu()
        {
            OpenCustomers("ACME chrome");
            Assert.Contains("label: Customers", Screen.Dump());
            Assert.Contains("button: " + Strings.LIST_REFRESH, Screen.Dump());

            // a toolbar item runs its page's action: multiple selection puts the selection count in the title bar
            Screen.Tap(Strings.MULTI_SELECT_ON_OFF);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 0, 5)), Screen.Dump());

            // the title bar's menu button opens the page's main menu
            Screen.Tap("MainMenu");
            Assert.True(Screen.WaitForText("popup ModalMenuView"), Screen.Dump());
            Assert.Contains("row: " + Strings.MENU_ADD_FAVORITE, Screen.Dump());
            Assert.Contains("row: " + Strings.MENU_ATTENTION, Screen.Dump());
            // the back key closes the menu
            Screen.Press(global::Android.Views.Keycode.Back);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }

        [Fact]
        public void LogoutReturnsToTheLoginScreen()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME logout", _Server.Port);
            // the pages' title bar shows the company; its close asks to log out
            Assert.Contains("label: ACME", Screen.Dump());
            // the back key on the home asks too; the question closed with the back key is asked again
            Screen.Press(global::Android.Views.Keycode.Back);
            Assert.True(Screen.WaitForText(Strings.LOG_OUT_MESSAGE), Screen.Dump());
            Screen.Press(global::Android.Views.Keycode.Back);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap("AppClose");
            Assert.True(Screen.WaitForText(Strings.LOG_OUT_MESSAGE), Screen.Dump());
            Screen.Tap(Strings.LOG_OUT_TEXT);

            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity && Screen.Dump().Contains("button: " + Strings.LOGIN_BUTTON)), Screen.Dump());
            Assert.True(Screen.WaitFor(() => _Server.Requests.Any(line => line.Contains(" Logout -> 200"))), string.Join("\n", _Server.Requests));
        }

        [Fact]
        public void GoingOfflineAndOnlineShowsInTheTitleBar()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME offline", _Server.Port);
            Assert.DoesNotContain("image: IsOfflineImage", Screen.Dump());

            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_GO_OFFLINE);
            // the offline data downloaded at the login is kept
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("image: IsOfflineImage"), Screen.Dump());

            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_GO_ONLINE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("image: IsOfflineImage")), Screen.Dump());
        }

        [Fact]
        public void AboutShowsTheVersionAndTheLicenceServerCheckFails()
        {
            LogIn("ACME about");
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_ABOUT);
            Assert.True(Screen.WaitForText("title: " + Strings.MENU_ABOUT), Screen.Dump());
            Assert.Contains("label: " + MNPlatform.Inst.Version, Screen.Dump());

            // the licence server cannot be reached from here (its name's lookup can take the call's whole timeout); a tap
            // while other work runs is refused without a word (one background work at a time): the user taps again
            var tapped = System.Diagnostics.Stopwatch.StartNew();
            Screen.Tap(Strings.TEST_LICENSE_SERVER);
            Assert.True(Screen.WaitFor(() =>
            {
                if (Screen.Dump().Contains(Strings.LICENSE_FAILED))
                    return true;
                if (tapped.Elapsed.TotalSeconds > 5 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress)
                {
                    Screen.Tap(Strings.TEST_LICENSE_SERVER);
                    tapped.Restart();
                }
                return false;
            }, 180000), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            // no dialog opens while a message box is still closing or the check's work is ending
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && !MNPlatform.Inst.MessageBoxHelper.IsDisplayed
                && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());

            // the button still works after a garbage collection (its command holds the controller's handler)
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Screen.Tap(Strings.ABOUT_LICENCE_BUTTON);
            Assert.True(Screen.WaitForText("title: " + Strings.TITLE_OPEN_SOURCE_LIC), Screen.Dump());
            CloseDialog(1);
            CloseDialog(0);
        }

        [Fact]
        public void AboutThisPageAndHelpDescribeTheList()
        {
            OpenCustomers("ACME help");
            OpenFromTheInformationMenu(Strings.ABOUT_THIS_PAGE);
            Assert.Contains("CustomerList", Screen.Dump());
            CloseDialog(0);

            OpenFromTheInformationMenu(Strings.MENU_HELP);
            // the legend of the list's toolbar
            Assert.Contains("label: " + Strings.HELP_LIST_ADD, Screen.Dump());
            CloseDialog(0);
        }

        /// <summary>The page's main menu, its information group, and the dialog the item names.</summary>
        private static void OpenFromTheInformationMenu(string item)
        {
            Screen.Tap("MainMenu");
            Screen.Tap(Strings.MENU_ATTENTION);
            Screen.Tap(item);
            Assert.True(Screen.WaitForText("title: " + item), Screen.Dump());
        }

        private static void CloseDialog(int dialogsLeft)
        {
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == dialogsLeft), Screen.Dump());
        }

        /// <summary>The shown list added to the favourites under the name, closed, and the home menu's favourites group opened.</summary>
        private static void AddToFavouritesAndCloseToThem(string name)
        {
            Screen.Tap("MainMenu");
            Screen.Tap(Strings.MENU_ADD_FAVORITE);
            Assert.True(Screen.WaitForText("title: " + Strings.TITLE_NEW_FAVORITE), Screen.Dump());
            Screen.Type(Strings.TITLE_NEW_FAVORITE, name);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap("Close");
            Assert.True(Screen.WaitForText("row: " + Strings.MAIN_CATEGORY_FAVORITES), Screen.Dump());
            Screen.Tap(Strings.MAIN_CATEGORY_FAVORITES);
        }

        [Fact]
        public void AFavouriteListShowsOnTheHomeMenuAndOpensFromThere()
        {
            OpenCustomers("ACME favourite");
            // the page closes to the home menu, where the favourite shows in its group and opens the list again
            AddToFavouritesAndCloseToThem("My customers");
            Assert.True(Screen.WaitForText("row: " + Strings.MAIN_CATEGORY_FAVORITES + " | My customers"), Screen.Dump());
            Screen.Tap("My customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());

            // the restored favourite offers to remove it; the home menu then has no favourites
            Screen.Tap("MainMenu");
            Screen.Tap(Strings.MENU_REMOVE_FAVORITE);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap("Close");
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("label: Home") && !Screen.Dump().Contains(Strings.MAIN_CATEGORY_FAVORITES)), Screen.Dump());
        }

        [Fact]
        public void AFavouriteOfAFilteredListOpensWithItsFilter()
        {
            OpenCustomers("ACME filtered favourite");
            Screen.Tap("Filter");
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", "chi");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: C00050")), Screen.Dump());
            // opened from the home menu, the favourite shows the filtered rows only
            AddToFavouritesAndCloseToThem("Chicago customers");
            Screen.Tap("Chicago customers");
            Assert.True(Screen.WaitForText("row: C00020 Trey Research | Chicago"), Screen.Dump());
            Assert.DoesNotContain("row: C00050", Screen.Dump());
        }
    }
}
