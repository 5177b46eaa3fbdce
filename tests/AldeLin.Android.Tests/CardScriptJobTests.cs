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
    /// The card's JavaScript: offline, the page Item prices runs the ERP's script (GetJSTemplates) in the Jint engine: the
    /// Unit Price's OnValidate refuses a price not above zero and keeps an accepted one, Raise price's OnPressed raises it.
    /// </summary>
    public class CardScriptJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardScriptJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The Unit Price of the stand-in's item of the No.</summary>
        private string ServerUnitPrice(string no)
        {
            var table = XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Item.xml"));
            return table.Root.Elements("Record").Where(r => (string)r.Element("No") == no).Select(r => (string)r.Element("Unit_Price")).FirstOrDefault();
        }

        [Fact]
        public void TheCardsScriptsValidateAndRunOnTheButton()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME script", _Server.Port);
            PrintJobTests.GoOfflineAndOpen("Item prices", "1900-S Paris Guest Chair, black", "row: Unit Price | 192.80");

            // the script's OnValidate refuses a price not above zero: its message shows and the price is not stored
            // (the card keeps the unsent edit, which holds back its toolbar, until the field gets a value the script accepts)
            CardMoreData.Edit("Unit Price", "0");
            Assert.True(Screen.WaitForText("label: The unit price of item 1900-S must be greater than 0."), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.Contains("row: Unit Price | 0.00", Screen.Dump());

            // an accepted price is saved
            CardMoreData.Edit("Unit Price", "200");
            Assert.True(Screen.WaitForText("row: Unit Price | 200.00"), Screen.Dump());

            // the button runs its OnPressed script: 10% more
            CardMoreData.TapToolbar("Raise price by 10%");
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.FUNCTION_CALL_QUESTION, "Raise price by 10%")), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Unit Price | 220.00"), Screen.Dump());
            Assert.Equal("192.8", ServerUnitPrice("1900-S"));

            // the change log holds the accepted price (not the refused one) and the script's; the synchronisation
            // takes them to the stand-in
            SyncJobTests.Synchronize("Unit Price : 192.80 -> 200.00");
            Assert.True(Screen.WaitFor(() => ServerUnitPrice("1900-S") == "220"), Screen.Dump());
        }
    }
}
