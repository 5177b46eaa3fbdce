using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The card job: a customer's card opens from the list, its fields are edited through their editors, and each
    /// change reaches the ERP stand-in's data and shows on the card.
    /// </summary>
    public class CardJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        private void OpenCard(string configuration, string row)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, _Server.Port);
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Screen.Tap(row);
            Assert.True(Screen.WaitForText("row: Contact |"), Screen.Dump());
        }

        /// <summary>Taps the field's row: its editor opens.</summary>
        internal static void OpenEditor(string field)
        {
            Screen.Tap(field);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
        }

        /// <summary>OK in the editor: the stand-in's record holds the value and the card's row shows it.</summary>
        private void Save(string no, string field, string value, string row)
        {
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ServerValue(no, field) == value), field + " on the server: " + ServerValue(no, field));
            Assert.True(Screen.WaitForText("row: " + row), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }

        private string ServerValue(string no, string field)
        {
            var table = XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Customer.xml"));
            return table.Root.Elements("Record").Where(r => (string)r.Element("No") == no).Select(r => (string)r.Element(field)).FirstOrDefault();
        }

        [Fact]
        public void EditsOfEachFieldTypeReachTheServer()
        {
            OpenCard("ACME card", "C00040 Alpine Ski House");

            OpenEditor("Contact");
            Screen.Type("Contact", "Mary Hall");
            Save("C00040", "Contact", "Mary Hall", "Contact | Mary Hall");

            OpenEditor("Visits per Month");
            Screen.Type("Visits per Month", "6");
            Save("C00040", "Visits_per_Month", "6", "Visits per Month | 6");

            OpenEditor("Credit Limit (LCY)");
            Screen.Type("Credit Limit (LCY)", "8100.5");
            Save("C00040", "Credit_Limit_LCY", "8100.5", "Credit Limit (LCY) | 8,100.50");

            // the date editor's calendar opens on the field's month; a day is tapped
            OpenEditor("Next Visit Date");
            Screen.Tap("28");
            Save("C00040", "Next_Visit_Date", "2027-01-28", "Next Visit Date | 01/28/2027");

            OpenEditor("Opening Time");
            Screen.Type("time", "10:15");
            Save("C00040", "Opening_Time", "10:15:00.0000000", "Opening Time | 10:15");

            OpenEditor("Last Visit Date Time");
            Screen.Tap("11");
            Screen.Type("time", "16:45");
            Save("C00040", "Last_Visit_Date_Time", "2026-12-11T16:45:00.000Z", "Last Visit Date Time | 12/11/2026 16:45");

            OpenEditor("Privacy Blocked");
            Screen.Tap("Privacy Blocked");
            Save("C00040", "Privacy_Blocked", "true", "Privacy Blocked | Yes");

            // an option is chosen in the check list of its captions
            OpenEditor("Blocked");
            Screen.Tap("Invoice");
            Save("C00040", "Blocked", "Invoice", "Blocked | Invoice");

            // the card read again from the stand-in shows what was saved
            Screen.Tap(Strings.MENU_REFRESH);
            Assert.True(Screen.WaitForText("row: Contact | Mary Hall"), Screen.Dump());
            Assert.Contains("row: Next Visit Date | 01/28/2027", Screen.Dump());
            Assert.Contains("row: Blocked | Invoice", Screen.Dump());
        }
    
        /// <summary>
        /// A field with a relation opens the related list; the chosen row's code fills the field.
        /// </summary>
        [Fact]
        public void ALookupFillsTheFieldFromTheRelatedList()
        {
            OpenCard("ACME lookup", "C00040 Alpine Ski House");

            OpenEditor("Salesperson Code");
            Assert.True(Screen.WaitForText("John Roberts"), Screen.Dump());
            // a tap selects the row, OK chooses it
            Screen.Tap("John Roberts");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ServerValue("C00040", "Salesperson_Code") == "JR"), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Salesperson Code | John Roberts"), Screen.Dump());
        }
    
        /// <summary>
        /// A value over the field's maximum shows the limit's message and is not saved; the +/- buttons of a
        /// quantity change it by its increment.
        /// </summary>
        [Fact]
        public void AValueOverTheMaximumIsRefusedAndPlusMinusChangeAQuantity()
        {
            OpenCard("ACME limits", "C00010 Adatum Corporation");

            OpenEditor("Visits per Month");
            Screen.Type("Visits per Month", "40");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.INC_DEC_LIMIT_REACHED + " (31)"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            // the editor stays open with the refused value; Cancel leaves the field as it was
            Assert.True(Screen.WaitForText("entry Visits per Month: [40]"), Screen.Dump());
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Contains("row: Visits per Month | 2", Screen.Dump());
            Assert.Equal("2", ServerValue("C00010", "Visits_per_Month"));

            Screen.Tap("Visits per Month increaseButtonLayout");
            Assert.True(Screen.WaitFor(() => ServerValue("C00010", "Visits_per_Month") == "3"), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Visits per Month | 3"), Screen.Dump());
            // a click while the row's edit is still being saved is dropped
            LoginJobTests.WaitForTheStartUp();
            Screen.Tap("Visits per Month decreaseButtonLayout");
            Assert.True(Screen.WaitFor(() => ServerValue("C00010", "Visits_per_Month") == "2"), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Visits per Month | 2"), Screen.Dump());
        }
    
        /// <summary>
        /// A flow field's drill-down button opens its related list, filtered by the card: the customers of the
        /// card's salesperson.
        /// </summary>
        [Fact]
        public void AFlowFieldDrillsDownToItsList()
        {
            OpenCard("ACME drill-down", "C00050 Relecloud");
            Assert.Contains("row: Customers of Salesperson | 2", Screen.Dump());

            Screen.Tap("Customers of Salesperson extraActionButtonLayout");
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Contact |")), Screen.Dump());
            Assert.True(Screen.WaitForText("row: C00020 Trey Research | Chicago"), Screen.Dump());
            Assert.Contains("row: C00050 Relecloud | Seattle", Screen.Dump());
            Assert.DoesNotContain("C00010", Screen.Dump());
        }
    }
}
