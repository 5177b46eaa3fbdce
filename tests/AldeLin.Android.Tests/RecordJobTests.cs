using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Widget;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The record jobs: Add on a list creates a record, Delete on a card deletes it, a page action runs the ERP
    /// stand-in's function, and a report the stand-in makes is saved and opened through the device's viewer.
    /// </summary>
    public class RecordJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public RecordJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        private void OpenCustomers(string configuration)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, _Server.Port);
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
        }

        private string Customers()
        {
            return File.ReadAllText(Path.Combine(_Server.DataFolder, "tables", "Customer.xml"));
        }

        /// <summary>On the new card: the name entered, the stand-in creates the customer under the next number; the card closed, the list shows it.</summary>
        private void CreateFabrikam()
        {
            Screen.Tap("Name");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type("Name", "Fabrikam Inc.");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: No. | C00051"), Screen.Dump());
            Assert.Contains("<No>C00051</No>\n    <Name>Fabrikam Inc.</Name>", Customers());
            Screen.Tap("Close");
            Assert.True(Screen.WaitForText("row: C00051 Fabrikam Inc."), Screen.Dump());
        }

        [Fact]
        public void AddCreatesACustomerAndDeleteDeletesIt()
        {
            OpenCustomers("ACME records");
            Screen.Tap("Add");
            Assert.True(Screen.WaitForText("row: Name"), Screen.Dump());

            // a page action before the required name is filled: the code's message asks for it
            Screen.Tap("Raise credit limit");
            Assert.True(Screen.WaitForText("label: " + Strings.WARNING_FILL_KEYS), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            CreateFabrikam();

            // Delete on its card asks; yes deletes it from the stand-in, and the list no longer shows it
            Screen.Tap("C00051 Fabrikam Inc.");
            Assert.True(Screen.WaitForText("row: No. | C00051"), Screen.Dump());
            Screen.Tap("Delete");
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("C00051") && Screen.Dump().Contains("row: C00050 Relecloud")), Screen.Dump());
            Assert.DoesNotContain("<No>C00051</No>", Customers());
        }

        [Fact]
        public void DeleteOnSelectedRowsDeletesThem()
        {
            OpenCustomers("ACME selection");
            Screen.Tap("Add");
            Assert.True(Screen.WaitForText("row: Name"), Screen.Dump());
            CreateFabrikam();

            // multiple selection: a second row's tap adds it, a third takes it off again (the list and the toolbar
            // drop a tap within 800/700 ms of the one before, as a double tap: the taps come at a user's pace)
            System.Threading.Thread.Sleep(800);
            Screen.Tap(Strings.MULTI_SELECT_ON_OFF);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 0, 6)), Screen.Dump());
            Screen.Tap("C00051 Fabrikam Inc.");
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 1, 6)), Screen.Dump());
            System.Threading.Thread.Sleep(900);
            Screen.Tap("C00050 Relecloud");
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 2, 6)), Screen.Dump());
            System.Threading.Thread.Sleep(900);
            Screen.Tap("C00050 Relecloud");
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 1, 6)), Screen.Dump());

            // the toolbar's Delete asks; yes deletes the selected customer from the stand-in and the list
            System.Threading.Thread.Sleep(800);
            Screen.Tap(Strings.MENU_DELETE_CARD);
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("C00051") && Screen.Dump().Contains("row: C00050 Relecloud")), Screen.Dump());
            Assert.Contains("row: C00010 Adatum Corporation", Screen.Dump());
            Assert.Contains("<No>C00050</No>", Customers());
            // the title and the toolbar count the rows left: none is selected, so Delete is gone
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.MULTI_SELECTED_TITLE, 0, 5)), Screen.Dump());
            Assert.DoesNotContain("button: " + Strings.MENU_DELETE_CARD, Screen.Dump());
            Assert.DoesNotContain("<No>C00051</No>", Customers());
        }

        [Fact]
        public void APageActionRunsTheFunctionAndShowsItsMessage()
        {
            OpenCustomers("ACME function");
            Screen.Tap("C00050 Relecloud");
            Assert.True(Screen.WaitForText("row: Credit Limit (LCY) | 12,000.00"), Screen.Dump());
            Screen.Tap("Raise credit limit");
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.FUNCTION_CALL_QUESTION, "Raise credit limit")), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);

            // the stand-in raises the limit and answers with the message the card shows; refreshed, the card shows the limit
            Assert.True(Screen.WaitFor(() => Toast.Shown.Contains("The credit limit of C00050 is now 13000.")), string.Join(" / ", Toast.Shown));
            Assert.Contains("<Credit_Limit_LCY>13000</Credit_Limit_LCY>", Customers());
            Screen.Tap("Refresh");
            Assert.True(Screen.WaitForText("row: Credit Limit (LCY) | 13,000.00"), Screen.Dump());
        }

        [Fact]
        public void AReportIsMadeSavedAndOpened()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME report", _Server.Port);
            Screen.Tap("Customer reports");
            Assert.True(Screen.WaitForText("row: Customers by city"), Screen.Dump());
            Screen.Tap("Customers by city");
            Assert.True(Screen.WaitForText("row: City"), Screen.Dump());
            Screen.Tap("City");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type("City", "Chicago");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: City | Chicago"), Screen.Dump());

            // the stand-in makes the report of the customers in the city: the PDF is saved and the device's viewer opens it
            int viewed = ActivityHost.Viewed.Count;
            Screen.Tap(Strings.MENU_CREATE_REPORT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Viewed.Count > viewed), Screen.Dump());
            var intent = ActivityHost.Viewed.Last();
            var file = intent.Data.ToString().Substring("file://".Length);
            Assert.Equal(("application/pdf", "CustomerReport.pdf"), (intent.Type, Path.GetFileName(file)));
            var report = File.ReadAllText(file, System.Text.Encoding.Latin1);
            Assert.StartsWith("%PDF-", report);
            Assert.Contains("(C00020  Trey Research  Chicago)", report);
            Assert.DoesNotContain("Adatum", report);
        }
    }
}
