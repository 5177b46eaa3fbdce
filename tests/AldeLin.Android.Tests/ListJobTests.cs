using System.Linq;
using AldeLin.And.Native.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The list job: after the login, a menu page opens from the home menu as a list of the server's
    /// records, and a row opens the record's card.
    /// </summary>
    public class ListJobTests : IClassFixture<ErpServerFixture>, System.IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListJobTests(ErpServerFixture server)
        {
            _Server = server;
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            foreach (var popup in PopupHelper.Instance.PopupStack.Reverse().ToList())
            {
                var closing = PopupHelper.Instance.Remove(popup);
                Screen.WaitFor(() => closing.IsCompleted);
            }
            ActivityHost.Shutdown();
        }

        [Fact]
        public void CustomersListShowsTheRowsAndARowOpensItsCard()
        {
            using (var appDb = MNPlatform.Inst.CreateAppDBManager())
                Screen.Tap(appDb.LoadSetting("LoginConfigSelectedName"));
            Screen.Tap(Strings.LIST_TOOLBAR_TITLE_ADD);
            Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME list");
            Screen.Type(Strings.LOGIN_SERVER, "127.0.0.1:" + _Server.Port);
            Screen.Type(Strings.LOGIN_INSTANCE, "ERP");
            Screen.Type(Strings.LOGIN_COMPANY, "ACME");
            Screen.Type(Strings.LOGIN_USERNAME, "ADMIN");
            Screen.Type(Strings.LOGIN_PASSWORD, "Admin#2026");
            Screen.Tap(Strings.LOGIN_SSL);
            Screen.Tap(Strings.MENU_SAVE);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            Screen.Tap("Sales");
            Assert.True(Screen.WaitForText("row: Sales | Customers"), Screen.Dump());

            // the list opens with the customers the server holds, each row its first and second line
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Assert.Contains("row: C00020 Trey Research | Chicago", Screen.Dump());
            Assert.Empty(Screen.Popups);

            // a row opens its customer's card with the record's fields
            Screen.Tap("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            Assert.Contains("row: City | Chicago", Screen.Dump());
            Assert.Contains("row: Salesperson Code | Peter Saddow", Screen.Dump());
        }
    }
}
