using System;
using System.IO;
using System.Linq;
using Android.App;
using AldeLin.Resources.Strings;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The list's jobs from its toolbar: the filter dialog and sorting, against the ERP stand-in.
    /// </summary>
    public class ListJobTests : IClassFixture<ErpServerFixture>, IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListJobTests(ErpServerFixture server)
        {
            _Server = server;
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
        }

        /// <summary>Filter, once no dialog is open and the toolbar takes a tap again (0.7 s after its last: a double tap is one).</summary>
        private static void TapFilterAgain()
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            System.Threading.Thread.Sleep(800);
            Screen.Tap("Filter");
        }

        /// <summary>Filter again, then the entry of the menu it shows (the saved filters, edit, the saved filters' list).</summary>
        private static void ChooseFromFilterMenu(string entry)
        {
            TapFilterAgain();
            Assert.True(Screen.WaitForText("popup ModalMenuView", 10000), Screen.Dump());
            Screen.Tap(entry);
        }

        /// <summary>The rows the list shows, in order.</summary>
        private static string[] Rows()
        {
            return Screen.Dump().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("row: C000")).ToArray();
        }

        [Fact]
        public void FilterNarrowsTheRowsAndAnEmptyValueShowsAll()
        {
            PagesJobTests.OpenCustomers("ACME filter", _Server.Port);
            Screen.Tap("Filter");
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", "chi");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().Length == 1), Screen.Dump());
            Assert.Equal("row: C00020 Trey Research | Chicago", Rows()[0]);

            // the City row emptied: no filter, all customers again
            TapFilterAgain();
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", "");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().Length == 5), Screen.Dump());
        }

        [Fact]
        public void SortingByNameDescendingReordersTheRows()
        {
            PagesJobTests.OpenCustomers("ACME sort", _Server.Port);
            Screen.Tap("Sorting");
            Assert.True(Screen.WaitForText("row: Name", 10000), Screen.Dump());
            Screen.Tap("Name");
            Screen.Tap("Descending");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().FirstOrDefault() == "row: C00020 Trey Research | Chicago"), Screen.Dump());
            Assert.Equal(new[] { "C00020", "C00030", "C00050", "C00040", "C00010" }, Rows().Select(r => r.Substring(5, 6)));
            // the stand-in keeps the user's key for the page
            Assert.Contains("<KeySelection PageNo=\"22\" KeyNo=\"2\" Ascending=\"false\" />", File.ReadAllText(Path.Combine(_Server.DataFolder, "users.xml")));
        }

        [Fact]
        public void ASavedFilterIsOfferedByFilterAndAppliesAgain()
        {
            PagesJobTests.OpenCustomers("ACME saved filter", _Server.Port);
            Screen.Tap("Filter");
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", "chi");
            Screen.Tap("Save");
            Assert.True(Screen.WaitForText("title: Save", 10000), Screen.Dump());
            Screen.Type(Strings.FILTER_SAVING_DESCRIPTION, "Chicago");
            Screen.Tap("OK");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().Length == 1), Screen.Dump());

            // the filter emptied again through the Filter button's menu, then the saved one chosen there
            ChooseFromFilterMenu(Strings.MENU_FILTER_EDIT);
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", "");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().Length == 5), Screen.Dump());
            ChooseFromFilterMenu("Chicago");
            Assert.True(Screen.WaitFor(() => Rows().Length == 1), Screen.Dump());
            Assert.Equal("row: C00020 Trey Research | Chicago", Rows()[0]);
        }
    }
}
