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
    /// The card's workflow stages: the stand-in's Visit plan card has two, Contact and Visits.
    /// </summary>
    public class CardWorkflowJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardWorkflowJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>
        /// The card opens on its first stage (its title in the header) with that stage's fields; Next shows once the
        /// stage's mandatory field is edited, and leads to the next stage's fields; Back returns; Next past the last
        /// stage restarts at the stage the page names, where Finish ends the workflow and the card shows every field.
        /// </summary>
        [Fact]
        public void NextBackAndFinishWalkTheStages()
        {
            CardMoreData.OpenAlpineSkiHouse(_Server, "ACME workflow", "Visit planning");
            Assert.Contains("label: Contact", Screen.Dump());
            Assert.DoesNotContain("row: Visits per Month", Screen.Dump());
            Assert.DoesNotContain("button: " + Strings.NEXT_BUTTON_TEXT, Screen.Dump());

            CardMoreData.Edit("Contact", "Mary Hall");
            Assert.True(Screen.WaitFor(() => CardMoreData.CustomerValue(_Server, "C00040", "Contact") == "Mary Hall"), Screen.Dump());
            Assert.True(Screen.WaitForText("button: " + Strings.NEXT_BUTTON_TEXT), Screen.Dump());

            CardMoreData.TapToolbar(Strings.NEXT_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Visits per Month | 3"), Screen.Dump());
            Assert.Contains("label: Visits", Screen.Dump());
            Assert.DoesNotContain("row: Contact |", Screen.Dump());

            CardMoreData.TapToolbar(Strings.BACK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Contact | Mary Hall"), Screen.Dump());
            Assert.DoesNotContain("row: Visits per Month", Screen.Dump());
            Assert.DoesNotContain("button: " + Strings.BACK_BUTTON_TEXT, Screen.Dump());

            CardMoreData.TapToolbar(Strings.NEXT_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Visits per Month | 3"), Screen.Dump());
            CardMoreData.TapToolbar(Strings.NEXT_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("button: " + Strings.WORKFLOW_FINISH), Screen.Dump());
            CardMoreData.TapToolbar(Strings.WORKFLOW_FINISH);
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("row: Contact | Mary Hall") && Screen.Dump().Contains("row: Visits per Month | 3")), Screen.Dump());
            Assert.DoesNotContain("label: Visits", Screen.Dump());
            Assert.DoesNotContain("button: " + Strings.BACK_BUTTON_TEXT, Screen.Dump());
            Assert.DoesNotContain("button: " + Strings.WORKFLOW_FINISH, Screen.Dump());
        }
    }

    /// <summary>
    /// The card's view settings in the modern design (the server's configuration says so in this test's data copy):
    /// show/hide fields and the navigation panel's previous/next record.
    /// </summary>
    public class CardModernDesignJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardModernDesignJobTests()
        {
            _Server = new ErpServerFixture();
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            // the skin the stand-in's data ships for the modern design, in the configuration's answer
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            doc.Root.Element(ns + "InitConfig").SetElementValue(ns + "Skin", null);
            doc.Root.Element(ns + "InitConfig").Add(XDocument.Load(Path.Combine(_Server.DataFolder, "skins", "ModernDesign.xml")).Root);
            doc.Save(config);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        private void OpenCardSetting(string configuration, string setting)
        {
            CardMoreData.OpenAlpineSkiHouse(_Server, configuration, "Customers");
            // the modern design's page menu holds the view settings under Settings
            Screen.Tap("MainMenu");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_SETTINGS), Screen.Dump());
            Screen.Tap(Strings.MENU_SETTINGS);
            Assert.True(Screen.WaitForText("row: " + setting), Screen.Dump());
            Screen.Tap(setting);
        }

        /// <summary>
        /// Show/hide fields lists the card's fields checked; a field unchecked there and OK leaves the card without it,
        /// and it stays hidden when the card is read again.
        /// </summary>
        [Fact]
        public void AFieldHiddenInShowHideFieldsLeavesTheCard()
        {
            OpenCardSetting("ACME hidden fields", Strings.MENU_SHOWHIDE);
            Assert.True(Screen.WaitForText("label: " + Strings.MENU_SHOWHIDE), Screen.Dump());
            Assert.Contains("row: Visits per Month", Screen.Dump());
            Screen.Tap("Contact");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Screen.Dump().Contains("row: Contact |")), Screen.Dump());
            Assert.Contains("row: Opening Time | 07:30", Screen.Dump());

            Screen.Tap(Strings.MENU_REFRESH);
            Assert.True(Screen.WaitForText("row: Opening Time | 07:30"), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.DoesNotContain("row: Contact |", Screen.Dump());
        }

        /// <summary>
        /// Show navigation puts the navigation panel on the card; its next and previous buttons open the list's next
        /// and previous records in the card.
        /// </summary>
        [Fact]
        public void TheNavigationPanelMovesToTheNextAndPreviousRecord()
        {
            OpenCardSetting("ACME navigation", Strings.SHOW_NAVIGATION);
            Assert.True(Screen.WaitForText("button: NAV_PANEL_BUTTON_ID_NEXT"), Screen.Dump());

            Screen.Tap("NAV_PANEL_BUTTON_ID_NEXT");
            Assert.True(Screen.WaitForText("row: No. | C00050"), Screen.Dump());
            Assert.Contains("row: Name | Relecloud", Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            Screen.Tap("NAV_PANEL_BUTTON_ID_PREV");
            Assert.True(Screen.WaitForText("row: No. | C00040"), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Screen.Tap("NAV_PANEL_BUTTON_ID_PREV");
            Assert.True(Screen.WaitForText("row: No. | C00030"), Screen.Dump());
            Assert.Contains("row: Name | School of Fine Art", Screen.Dump());
        }
    }

    /// <summary>
    /// The server's field-control answer: the stand-in's Visit plan card has a field-control field, and its rule
    /// refuses more than 20 visits a month with a message box in that field.
    /// </summary>
    public class CardFieldControlJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardFieldControlJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        [Fact]
        public void AValueTheServerRefusesShowsItsMessageAndIsNotSaved()
        {
            // the card's Visits stage, after the Contact stage's mandatory field
            CardMoreData.OpenAlpineSkiHouse(_Server, "ACME field control", "Visit planning");
            CardMoreData.Edit("Contact", "Ann Lee-Hall");
            Assert.True(Screen.WaitFor(() => CardMoreData.CustomerValue(_Server, "C00040", "Contact") == "Ann Lee-Hall"), Screen.Dump());
            CardMoreData.TapToolbar(Strings.NEXT_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Visits per Month | 3"), Screen.Dump());

            // the stand-in answers the update with the value it kept and the rule's message box
            CardMoreData.Edit("Visits per Month", "25");
            Assert.True(Screen.WaitForText("label: A customer can be visited at most 20 times a month."), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.Contains("row: Visits per Month | 3", Screen.Dump());
            Assert.Equal("3", CardMoreData.CustomerValue(_Server, "C00040", "Visits_per_Month"));

            // a value the rule allows is saved, with no box
            CardMoreData.Edit("Visits per Month", "12");
            Assert.True(Screen.WaitFor(() => CardMoreData.CustomerValue(_Server, "C00040", "Visits_per_Month") == "12"), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Visits per Month | 12"), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.Empty(Screen.Popups);
        }
    }

    /// <summary>The card tests' steps and the stand-in's data they read.</summary>
    internal static class CardMoreData
    {
        /// <summary>A toolbar button, tapped as a user does: the toolbar ignores a tap within 700 ms of the one before.</summary>
        internal static void TapToolbar(string text)
        {
            LoginJobTests.WaitForTheStartUp();
            System.Threading.Thread.Sleep(800);
            Screen.Tap(text);
        }

        /// <summary>Logs in and opens C00040's card from a list of customers (Customers or Visit planning).</summary>
        internal static void OpenAlpineSkiHouse(ErpServerFixture server, string configuration, string list)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, server.Port);
            Screen.Tap(list);
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("row: Contact | Tom Hall"), Screen.Dump());
        }

        /// <summary>Taps the field's row, types the value into its editor and taps OK.</summary>
        internal static void Edit(string field, string value)
        {
            LoginJobTests.WaitForTheStartUp();
            Screen.Tap(field);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type(field, value);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
        }

        /// <summary>A field of a customer in the stand-in's data.</summary>
        internal static string CustomerValue(ErpServerFixture server, string no, string field)
        {
            var table = XDocument.Load(Path.Combine(server.DataFolder, "tables", "Customer.xml"));
            return table.Root.Elements("Record").Where(r => (string)r.Element("No") == no).Select(r => (string)r.Element(field)).FirstOrDefault();
        }

    }
}
