using System;
using System.Linq;
using AldeLin.List.Filter;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// More of the list's jobs: the server's filters, downloaded at login, under the list's Filter button.
    /// </summary>
    public class ListMoreJobTests : IClassFixture<ErpServerFixture>, IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListMoreJobTests(ErpServerFixture server)
        {
            _Server = server;
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
        }

        /// <summary>The rows the Item Scan list shows, in order.</summary>
        private static string[] ItemRows()
        {
            return Screen.Dump().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("row: 1")).ToArray();
        }

        [Fact]
        public void AServerFilterIsOfferedByFilterAndApplies()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME server filter", _Server.Port);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("label: " + Strings.PLEASE_WAIT)), Screen.Dump());
            Assert.Contains(_Server.Requests, r => r.Contains("DownloadServerFilters"));
            Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("Item Scan"), Screen.Dump());
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1908-S London Swivel Chair, blue"), Screen.Dump());

            // the server's "Athens" filter (its name marked as the server's) narrows the items to the two Athens ones
            Screen.Tap("Filter");
            Assert.True(Screen.WaitForText("popup ModalMenuView", 10000), Screen.Dump());
            Screen.Tap("Athens" + SavedFiltersManager.SERVER_FILTER_UNIQUE_STRING);
            Assert.True(Screen.WaitFor(() => ItemRows().SequenceEqual(new[] { "row: 1896-S Athens Desk", "row: 1906-S Athens Mobile Pedestal" })), Screen.Dump());
        }
    }
}
