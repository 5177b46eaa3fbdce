using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.List.Filter;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// More of the list's jobs: the server's filters, downloaded at login, under the list's Filter button; on the
    /// stand-in's Customer visits list the rows' quick action, their read state and the map.
    /// </summary>
    public class ListMoreJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListMoreJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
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

        /// <summary>
        /// A saved filter chosen from the saved filters' list replaces the filter on before: the server's Athens filter
        /// does not stay on beside it, and the item the saved filter names shows.
        /// </summary>
        [Fact]
        public void ASavedFilterFromTheSavedFiltersListReplacesTheServerFilterOnBefore()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME server filter list", _Server.Port);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("label: " + Strings.PLEASE_WAIT)), Screen.Dump());
            Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("Item Scan"), Screen.Dump());
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1908-S London Swivel Chair, blue"), Screen.Dump());

            // a filter on the item number saved as "Chair"
            ListJobTests.ChooseFromFilterMenu(Strings.MENU_FILTER_EDIT);
            ListJobTests.SaveFilterAndApply("No.", "1908", "Chair");
            Assert.True(Screen.WaitFor(() => ItemRows().SequenceEqual(new[] { "row: 1908-S London Swivel Chair, blue" })), Screen.Dump());

            // the server's Athens filter, then "Chair" from the saved filters' list
            ListJobTests.ChooseFromFilterMenu("Athens" + SavedFiltersManager.SERVER_FILTER_UNIQUE_STRING);
            Assert.True(Screen.WaitFor(() => ItemRows().SequenceEqual(new[] { "row: 1896-S Athens Desk", "row: 1906-S Athens Mobile Pedestal" })), Screen.Dump());
            ListJobTests.ChooseFromFilterMenu(Strings.MENU_SAVED_FILTERS);
            Assert.True(Screen.WaitForText(Strings.TITLE_SAVED_FILTER_LIST, 10000), Screen.Dump());
            Screen.Tap("Chair");
            Assert.True(Screen.WaitForText("label: No.", 10000), Screen.Dump());
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap("Close");
            Assert.True(Screen.WaitFor(() => ItemRows().SequenceEqual(new[] { "row: 1908-S London Swivel Chair, blue" })), Screen.Dump());
        }

        /// <summary>The rows the Customer visits list shows, in order.</summary>
        private static string[] CustomerRows()
        {
            return Screen.Dump().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("row: C000")).ToArray();
        }

        /// <summary>A customer's field as the stand-in's data holds it.</summary>
        private string ServerValue(string no, string field)
        {
            var doc = XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Customer.xml"));
            return (string)doc.Root.Elements("Record").First(r => (string)r.Element("No") == no).Element(field);
        }

        private void OpenCustomerVisits(string configuration)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, _Server.Port);
            Screen.Tap("Customer visits");
            Assert.True(Screen.WaitFor(() => CustomerRows().Length == 5), Screen.Dump());
        }

        /// <summary>
        /// A row's quick action (the list field Raise credit limit) asks, runs the page function on the row's
        /// customer in the stand-in and shows the row again with the new value; the row counts as read.
        /// </summary>
        [Fact]
        public void TheRowsQuickActionRunsTheFunctionOnItsCustomer()
        {
            OpenCustomerVisits("ACME quick action");
            Assert.Contains("label: Customer visits (5)", Screen.Dump());
            Screen.Tap("C00030 School of Fine Art quickactionimage");
            Assert.True(Screen.WaitForText("Do you want to run Raise credit limit?", 10000), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: C00030 School of Fine Art | Miami 1,000.00 (5)", 10000), Screen.Dump());
            Assert.Equal("1000", ServerValue("C00030", "Credit_Limit_LCY"));
            Assert.Contains(_Server.Requests, r => r.Contains("RaiseCreditLimit"));
            Assert.True(Screen.WaitForText("label: Customer visits (4)", 10000), Screen.Dump());
        }

        /// <summary>A toolbar button, once no dialog is open and the toolbar takes a tap again (0.7 s after its last).</summary>
        private static void TapToolbar(string button)
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            System.Threading.Thread.Sleep(800);
            Screen.Tap(button);
        }

        /// <summary>
        /// The Customer visits card tracks read state: opening a row's card marks it read (the title counts the
        /// unread rows), the toolbar's Unread shows only the unread rows, and the card's Mark as unread makes it
        /// unread again.
        /// </summary>
        [Fact]
        public void OpeningACardMarksItsRowReadAndTheUnreadFilterLeavesItOut()
        {
            OpenCustomerVisits("ACME read state");
            Assert.Contains("label: Customer visits (5)", Screen.Dump());
            Screen.Tap("C00020 Trey Research");
            Assert.True(Screen.WaitForText("button: " + Strings.UNREAD_TOOLBAR_MAKE_UNREAD), Screen.Dump());
            TapToolbar("Close");
            Assert.True(Screen.WaitForText("label: Customer visits (4)"), Screen.Dump());

            TapToolbar(Strings.LIST_TOOLBAR_TITLE_UNREAD);
            Assert.True(Screen.WaitFor(() => CustomerRows().Length == 4 && !Screen.Dump().Contains("row: C00020")), Screen.Dump());
            TapToolbar(Strings.LIST_TOOLBAR_TITLE_UNREAD);
            Assert.True(Screen.WaitFor(() => CustomerRows().Length == 5), Screen.Dump());

            Screen.Tap("C00020 Trey Research");
            TapToolbar(Strings.UNREAD_TOOLBAR_MAKE_UNREAD);
            Assert.True(Screen.WaitForText("button: " + Strings.UNREAD_TOOLBAR_MAKE_READ), Screen.Dump());
            TapToolbar("Close");
            Assert.True(Screen.WaitForText("label: Customer visits (5)"), Screen.Dump());
        }

        /// <summary>
        /// Map turns the list into its map: the rows' cities, geocoded by the platform (the geocoder stand-in's
        /// file), show as positions, and the address it cannot find is named in a warning; a position opens its
        /// row's card. The positions found are kept in the LocationCache table: the map shows them again with no
        /// geocoder.
        /// </summary>
        [Fact]
        public void TheMapShowsTheRowsAddressesAsPositions()
        {
            string geocoder = Path.Combine(Path.GetTempPath(), "aldelin-geocoder-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(geocoder, new[] { "Atlanta\t33.749\t-84.388", "Chicago\t41.8781\t-87.6298", "Miami\t25.7617\t-80.1918", "Denver\t39.7392\t-104.9903" });
            Environment.SetEnvironmentVariable(Xamarin.Forms.Maps.Geocoder.FILE_SETTING, geocoder);
            try
            {
                OpenCustomerVisits("ACME map");
                TapToolbar(Strings.LIST_TOOLBAR_TITLE_MAP);
                Assert.True(Screen.WaitForText(Strings.MAP_VIEW_NOT_FOUND_ADDRESSES + "\n - C00050 Relecloud", 10000), Screen.Dump());
                Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
                Assert.True(Screen.WaitForText("button: C00020 Trey Research | Chicago 2,500.50 (5) | 41.8781, -87.6298"), Screen.Dump());
                Assert.Contains("button: C00040 Alpine Ski House | Denver 7,300.25 (5) | 39.7392, -104.9903", Screen.Dump());
                Assert.Empty(CustomerRows());

                // the list again, and the map once more without the geocoder: the positions come from the cache
                File.Delete(geocoder);
                TapToolbar(Strings.LIST_TOOLBAR_TITLE_MAP);
                Assert.True(Screen.WaitFor(() => CustomerRows().Length == 5), Screen.Dump());
                TapToolbar(Strings.LIST_TOOLBAR_TITLE_MAP);
                Assert.True(Screen.WaitForText("button: C00010 Adatum Corporation | Atlanta 15,000.00 (5) | 33.749, -84.388"), Screen.Dump());

                Screen.Tap("C00010 Adatum Corporation | Atlanta 15,000.00 (5) | 33.749, -84.388");
                Assert.True(Screen.WaitForText("row: No. | C00010"), Screen.Dump());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Xamarin.Forms.Maps.Geocoder.FILE_SETTING, null);
                File.Delete(geocoder);
            }
        }
    }
}

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The list's flow filters, which the modern design offers in the list's menu: the test's data copy has the
    /// server's configuration answer say ModernDesign (every other test runs the classic design).
    /// </summary>
    public class ListFlowFilterJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ListFlowFilterJobTests()
        {
            _Server = new ErpServerFixture();
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            XNamespace ic = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            var initConfig = doc.Root.Element(ic + "InitConfig");
            // the modern design's skin: one page style and one font, the paddings and the general fonts
            if (initConfig.Element(ic + "Skin") == null)
                initConfig.Add(XElement.Parse(@"<Skin xmlns='urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig'>
  <ModernDesign>true</ModernDesign>
  <GlobalSyleId>S1</GlobalSyleId>
  <PageStyles><PageStyle><Id>S1</Id><ColumnPercentage>60</ColumnPercentage><AlternateColor>255,255,255</AlternateColor><TopLeft>F1</TopLeft><TopRight>F1</TopRight>
    <MiddleLeft>F1</MiddleLeft><MiddleRight>F1</MiddleRight><BottomLeft>F1</BottomLeft><BottomRight>F1</BottomRight>
    <CardCaptionFont>F1</CardCaptionFont><CardValueFont>F1</CardValueFont><CardGroupFont>F1</CardGroupFont></PageStyle></PageStyles>
  <FontStyles><FontStyle><Id>F1</Id><Size>Normal</Size><Color>0,0,0</Color></FontStyle></FontStyles>
  <PaddingsSeparators><ListPadding>2</ListPadding><ListItemSeparatorWidth>1</ListItemSeparatorWidth><CardPadding>2</CardPadding>
    <CardItemSeparatorWidth>1</CardItemSeparatorWidth><CardGroupSeparatorWidth>1</CardGroupSeparatorWidth><HomePadding>2</HomePadding>
    <HomeItemSeparatorWidth>1</HomeItemSeparatorWidth><HomeGroupSeparatorWidth>1</HomeGroupSeparatorWidth></PaddingsSeparators>
  <GeneralFonts><ToolbarCaptionFont>F1</ToolbarCaptionFont><TitleFont>F1</TitleFont><HomeCategoryFont>F1</HomeCategoryFont>
    <HomeElementFont>F1</HomeElementFont><ExtraActionButtonFont>F1</ExtraActionButtonFont><TitleFirstLineFont>F1</TitleFirstLineFont>
    <TitleSecondLineFont>F1</TitleSecondLineFont></GeneralFonts>
</Skin>"));
            doc.Save(config);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The list's menu → Settings → Flow filter: the flow filter dialog of the list.</summary>
        private static void OpenTheFlowFilters()
        {
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Screen.Tap("MainMenu");
            Assert.True(Screen.WaitForText("popup ModalMenuView", 10000), Screen.Dump());
            Screen.Tap(Strings.MENU_SETTINGS);
            Assert.True(Screen.WaitForText("row: " + Strings.FLOW_FILTER, 10000), Screen.Dump());
            Screen.Tap(Strings.FLOW_FILTER);
            Assert.True(Screen.WaitForText("label: Salesperson Filter", 10000), Screen.Dump());
        }

        /// <summary>
        /// A flow filter set in the list's Flow filter dialog is saved for the user on the server (SaveFlowFilter)
        /// and the list is read again: its flow field (the customers of the salesperson filter) follows it; the
        /// dialog shows it the next time.
        /// </summary>
        [Fact]
        public void AFlowFilterIsSavedOnTheServerAndTheListReadAgain()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME flow filter", _Server.Port);
            Screen.Tap("Customer visits");
            Assert.True(Screen.WaitForText("row: C00010 Adatum Corporation | Atlanta 15,000.00 (5)"), Screen.Dump());

            OpenTheFlowFilters();
            int before = _Server.Requests.Count;
            Screen.Type("Salesperson Filter", "PS");
            Screen.Tap("Apply");
            Assert.True(Screen.WaitFor(() => _Server.Requests.Skip(before).SkipWhile(r => !r.Contains("SaveFlowFilter"))
                .Any(r => r.Contains("/Page/CustomerVisitList ReadMultiple"))), string.Join("\n", _Server.Requests.Skip(before)));
            // the stand-in counts the customers of the salesperson filter (its FlowFilterCount): two of PS
            Assert.True(Screen.WaitForText("row: C00010 Adatum Corporation | Atlanta 15,000.00 (2)"), Screen.Dump());
            var saved = XDocument.Load(Path.Combine(_Server.DataFolder, "users.xml")).Root.Element("User").Elements("FlowFilter").ToList();
            Assert.Contains(saved, f => (string)f.Attribute("PageName") == "CustomerVisitList" && (string)f.Attribute("FieldName") == "Salesperson_Filter"
                && (string)f.Attribute("FilterText") == "PS");

            OpenTheFlowFilters();
            Assert.Contains("entry: [PS]", Screen.Dump());
        }
    }
}
