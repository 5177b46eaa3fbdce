using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Android.App;
using AldeLin.Resources.Strings;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The list's jobs from its toolbar: the filter dialog and sorting, against the ERP stand-in.
    /// </summary>
    public class ListJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>Filter, once no dialog is open and the toolbar takes a tap again (0.7 s after its last: a double tap is one).</summary>
        private static void TapFilterAgain()
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            System.Threading.Thread.Sleep(800);
            Screen.Tap("Filter");
        }

        /// <summary>Filter again, then the entry of the menu it shows (the saved filters, edit, the saved filters' list).</summary>
        internal static void ChooseFromFilterMenu(string entry)
        {
            TapFilterAgain();
            Assert.True(Screen.WaitForText("popup ModalMenuView", 10000), Screen.Dump());
            Screen.Tap(entry);
        }

        /// <summary>In the open filter dialog: the field typed, the filter saved under the name, then applied.</summary>
        internal static void SaveFilterAndApply(string field, string value, string name)
        {
            Assert.True(Screen.WaitForText("label: " + field, 10000), Screen.Dump());
            Screen.Type(field, value);
            Screen.Tap("Save");
            Assert.True(Screen.WaitForText("title: Save", 10000), Screen.Dump());
            Screen.Type(Strings.FILTER_SAVING_DESCRIPTION, name);
            Screen.Tap("OK");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap("Apply");
        }

        /// <summary>The rows the list shows, in order.</summary>
        private static string[] Rows()
        {
            return Screen.Dump().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("row: C000")).ToArray();
        }

        /// <summary>In the open filter dialog: the city typed and applied, until the list shows as many rows.</summary>
        private static void ApplyCity(string city, int rows)
        {
            Assert.True(Screen.WaitForText("label: City", 10000), Screen.Dump());
            Screen.Type("City", city);
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Rows().Length == rows), Screen.Dump());
        }

        [Fact]
        public void FilterNarrowsTheRowsAndAnEmptyValueShowsAll()
        {
            PagesJobTests.OpenCustomers("ACME filter", _Server.Port);
            Screen.Tap("Filter");
            ApplyCity("chi", 1);
            Assert.Equal("row: C00020 Trey Research | Chicago", Rows()[0]);

            // the City row emptied: no filter, all customers again
            TapFilterAgain();
            ApplyCity("", 5);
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
            SaveFilterAndApply("City", "chi", "Chicago");
            Assert.True(Screen.WaitFor(() => Rows().Length == 1), Screen.Dump());

            // the filter emptied again through the Filter button's menu, then the saved one chosen there
            ChooseFromFilterMenu(Strings.MENU_FILTER_EDIT);
            ApplyCity("", 5);
            ChooseFromFilterMenu("Chicago");
            Assert.True(Screen.WaitFor(() => Rows().Length == 1), Screen.Dump());
            Assert.Equal("row: C00020 Trey Research | Chicago", Rows()[0]);
        }

        [Fact]
        public void RefreshShowsAnotherUsersChange()
        {
            PagesJobTests.OpenCustomers("ACME refresh", _Server.Port);
            SetCityOnTheServer(_Server, "C00040", "Aspen");
            Screen.Tap("Refresh");
            Assert.True(Screen.WaitForText("row: C00040 Alpine Ski House | Aspen"), Screen.Dump());
        }

        [Fact]
        public void MultipleSelectionSelectsAllRows()
        {
            PagesJobTests.OpenCustomers("ACME multiple", _Server.Port);
            Screen.Tap(Strings.MULTI_SELECT_ON_OFF);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 0, 5)), Screen.Dump());
            System.Threading.Thread.Sleep(800);
            Screen.Tap(Strings.MULTI_SELECT_SELECT_ALL);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 5, 5)), Screen.Dump());
        }

        /// <summary>Another client's SOAP calls to the stand-in: the customer card read by its number, then updated.</summary>
        internal static void SetCityOnTheServer(ErpServerFixture server, string no, string city)
        {
            XNamespace ns = "urn:microsoft-dynamics-schemas/page/customercard";
            var read = PageCall(server, "CustomerCard", "ReadMultiple", new XElement(ns + "ReadMultiple",
                new XElement(ns + "filter", new XElement(ns + "Field", "No"), new XElement(ns + "Criteria", no))));
            PageCall(server, "CustomerCard", "Update", new XElement(ns + "Update", new XElement(ns + "CustomerCard",
                new XElement(ns + "Key", read.Descendants(ns + "Key").First().Value), new XElement(ns + "City", city))));
        }

        /// <summary>Another client's SOAP call to a page of the stand-in.</summary>
        internal static XDocument PageCall(ErpServerFixture server, string page, string method, XElement body)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + server.Port + "/ERP/WS/ACME/Page/" + page)
            {
                Content = new StringContent(new XElement(soap + "Envelope", new XElement(soap + "Body", body)).ToString(), Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPAction", "urn:microsoft-dynamics-schemas/page/" + page.ToLowerInvariant() + ":" + method);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ADMIN:Admin#2026")));
            var response = client.Send(request);
            return XDocument.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
