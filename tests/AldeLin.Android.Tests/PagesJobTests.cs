using System;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The pages container's jobs: each page's title bar, toolbar and main menu, and what the menus reach.
    /// </summary>
    public class PagesJobTests : IClassFixture<ErpServerFixture>, IDisposable
    {
        private readonly ErpServerFixture _Server;

        public PagesJobTests(ErpServerFixture server)
        {
            _Server = server;
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
        }

        internal static void OpenCustomers(string configuration, int port)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, port);
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
        }

        [Fact]
        public void AListShowsItsTitleToolbarAndMainMenu()
        {
            OpenCustomers("ACME chrome", _Server.Port);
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
        }
    }
}
