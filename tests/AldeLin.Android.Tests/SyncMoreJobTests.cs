using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// Offline changes the ERP refuses: shown and reverted on the synchronisation view; with the offline
    /// administration on, uploaded for the administrator, checked out while synchronised and reverted on the ERP.
    /// </summary>
    public class SyncMoreJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SyncMoreJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>Taps the card's field and types its new value into the editor.</summary>
        internal static void EditDescription(string card, string value)
        {
            Screen.Tap("Description");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type("Description", value);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            // the card's title shows the stored card once the update is in the change log
            Assert.True(Screen.WaitForText("label: " + card + " " + value), Screen.Dump());
        }

        /// <summary>Closes the card on top and opens the row's card from the list below it.</summary>
        internal static void OpenAnotherItem(string row)
        {
            Screen.Tap("Close");
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Description |")), Screen.Dump());
            Pause();
            Screen.Tap(row);
            Assert.True(Screen.WaitForText("row: Description | " + row.Substring(row.IndexOf(' ') + 1)), Screen.Dump());
        }

        [Fact]
        public void ARefusedChangeShowsItsErrorAndIsReverted()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME refused", _Server.Port);
            EditTheBlockedChairOfflineAndSynchronize();
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText("You cannot change Item 1908-S, because it is blocked."), Screen.Dump());
            Assert.True(Screen.WaitForText(Strings.OFFLINE_SYNC_FINISHED_ERROR), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Equal("London Swivel Chair, blue", SyncJobTests.ServerDescription(_Server, "1908-S"));

            // the refused change is dismissed; the refreshed offline data brings the server's value back
            DismissAllAndOpenTheItems("1908-S London Swivel Chair, blue");
        }

        [Fact]
        public void AChangeToAnItemAnotherUserChangedIsRepairedFromItsCard()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME repair", _Server.Port);
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            EditDescription("1896-S", "Athens Desk, oak");
            // meanwhile another user raises the desk's price on the ERP
            AnotherUserSetsThePrice(_Server, "1896-S", "1100");

            SyncJobTests.OpenSynchronization("Description : Athens Desk -> Athens Desk, oak");
            // the ERP refuses the change made to the older copy
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_SYNC_FINISHED_ERROR), Screen.Dump());
            Assert.Contains("row: Items: 1896-S Athens Desk, oak | Description : Athens Desk -> Athens Desk, oak | The record has been modified by another user.", Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());

            // its row reopens the card with the ERP's values and the change; Restart replays it on the ERP's copy
            Pause();
            Screen.Tap("Items: 1896-S Athens Desk, oak");
            Assert.True(Screen.WaitForText("row: Unit Price | 1,100.00"), Screen.Dump());
            Assert.Contains("row: Description | Athens Desk, oak", Screen.Dump());
            Pause();
            Screen.Tap(Strings.MENU_OFFLINE_REPAIR_RESTART);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_SYNC_FINISHED_OK), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.Equal("Athens Desk, oak", SyncJobTests.ServerDescription(_Server, "1896-S"));
            var item = XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Item.xml")).Root.Elements("Record").Single(r => (string)r.Element("No") == "1896-S");
            Assert.Equal("1100", (string)item.Element("Unit_Price"));
        }

        /// <summary>Another client sets the price of the item on the ERP.</summary>
        internal static void AnotherUserSetsThePrice(ErpServerFixture server, string no, string price)
        {
            XNamespace ns = "urn:microsoft-dynamics-schemas/page/itemlist";
            var read = ListJobTests.PageCall(server, "ItemList", "ReadMultiple", new XElement(ns + "ReadMultiple",
                new XElement(ns + "filter", new XElement(ns + "Field", "No"), new XElement(ns + "Criteria", no))));
            ListJobTests.PageCall(server, "ItemList", "Update", new XElement(ns + "Update", new XElement(ns + "ItemList",
                new XElement(ns + "Key", read.Descendants(ns + "Key").First().Value), new XElement(ns + "Unit_Price", price))));
        }

        /// <summary>
        /// Offline, the second card opened from the Items list (the blocked item 1908-S) gets a new description;
        /// the synchronisation view lists the change.
        /// </summary>
        internal static void EditTheBlockedChairOfflineAndSynchronize()
        {
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            OpenAnotherItem("1908-S London Swivel Chair, blue");
            EditDescription("1908-S", "London Swivel Chair, red");
            SyncJobTests.OpenSynchronization("Description : London Swivel Chair, blue -> London Swivel Chair, red");
        }

        /// <summary>
        /// Dismiss all on the synchronisation view, then the offline data refreshed (asked twice, as at a login);
        /// the Items list opened from the home menu shows the row.
        /// </summary>
        internal static void DismissAllAndOpenTheItems(string row)
        {
            Pause();
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_DISMISS_ALL);
            Assert.True(Screen.WaitForText(Strings.SYNC_REVERT_ALL_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Items:")), Screen.Dump());
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            // the download asks once more, as at a login
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0 && Screen.Dump().Contains(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH)), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Screen.Tap("Close");
            Assert.True(Screen.WaitForText("row: Inventory | Items"), Screen.Dump());
            Pause();
            Screen.Tap("Items");
            Assert.True(Screen.WaitForText("row: " + row), Screen.Dump());
        }

        /// <summary>
        /// Sets the general setting of the stand-in's configuration (in this test class's copy of its data) and
        /// adds the settings that follow it, given as name and value; the stand-in reads it at its start.
        /// </summary>
        internal static void ChangeGeneralSetting(ErpServerFixture server, string name, string value, params string[] added)
        {
            server.Stop();
            string config = Path.Combine(server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            var setting = doc.Root.Descendants().First(e => e.Name.LocalName == name);
            setting.Value = value;
            for (int i = added.Length - 2; i >= 0; i -= 2)
                setting.AddAfterSelf(new XElement(setting.Name.Namespace + added[i], added[i + 1]));
            doc.Save(config);
            server.Start();
        }

        /// <summary>
        /// A user's pause: the list takes no second tap within 800 ms of the one before (a double tap's guard),
        /// the toolbar none within 700 ms. The host's main thread goes on meanwhile.
        /// </summary>
        internal static void Pause()
        {
            var until = DateTime.UtcNow.AddMilliseconds(1000);
            Screen.WaitFor(() => DateTime.UtcNow > until);
        }
    }

    /// <summary>
    /// With the offline administration on (in this test's copy of the stand-in's configuration), offline changes
    /// go to the administrator's list on the ERP (AldeLinOfflineModification), which the synchronisation checks out
    /// and a revert dismisses.
    /// </summary>
    public class SyncAdminJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SyncAdminJobTests()
        {
            _Server = new ErpServerFixture();
            SyncMoreJobTests.ChangeGeneralSetting(_Server, "OfflineAdminEnabled", "true");
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The administrator's entries on the ERP (header records) of the page's card.</summary>
        private XElement[] Modifications(string firstLine)
        {
            try
            {
                return XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "AldeLinOfflineModification.xml")).Root.Elements("Record")
                    .Where(r => ((string)r.Element("Client_First_Line") ?? "").StartsWith(firstLine)).ToArray();
            }
            catch (IOException)
            {
                return new XElement[0];
            }
        }

        [Fact]
        public void ARefusedChangeIsUploadedForTheAdministratorAndItsRevertDismissesItThere()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME admin", _Server.Port);
            SyncMoreJobTests.EditTheBlockedChairOfflineAndSynchronize();
            // the ERP refuses it; the user uploads it for the administrator, who sees the change and its error
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_ADMIN_ASK_UPLOAD_MODIFICATION), Screen.Dump());
            Assert.Contains("You cannot change Item 1908-S, because it is blocked.", Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.UPLOAD_COMPLETED), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            var uploaded = Modifications("Items: 1908-S").Single();
            Assert.Equal("Update", (string)uploaded.Element("Operation"));
            Assert.Equal("SynchErrorServer", (string)uploaded.Element("Status"));
            Assert.Equal("You cannot change Item 1908-S, because it is blocked.", (string)uploaded.Element("Error_Message"));
            Assert.Equal("London Swivel Chair, red", uploaded.Descendants("New_Value").Single().Value);

            // the revert dismisses it on the ERP too; the local data is the ERP's again after the refresh
            SyncMoreJobTests.DismissAllAndOpenTheItems("1908-S London Swivel Chair, blue");
            Assert.Equal("SynchDismissedServer", (string)Modifications("Items: 1908-S").Single().Element("Status"));
        }

        [Fact]
        public void AChangeUploadedForTheAdministratorIsCheckedOutWhileItIsSynchronised()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME checkout", _Server.Port);
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.EditDescription("1896-S", "Athens Desk, oak");
            SyncJobTests.OpenSynchronization("Description : Athens Desk -> Athens Desk, oak");
            Screen.Tap(Strings.MENU_OFFLINE_UPLOAD_FOR_ADMIN);
            Assert.True(Screen.WaitForText(Strings.UPLOAD_COMPLETED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.Equal("NotSynchronizedServer", (string)Modifications("Items: 1896-S").Single().Element("Status"));

            SyncMoreJobTests.Pause();
            int before = _Server.Requests.Count;
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.Equal("Athens Desk, oak", SyncJobTests.ServerDescription(_Server, "1896-S"));
            // the device checked the entry out before it replayed the change and back in after; the entry shows it
            // synchronised with the item's new key
            var calls = _Server.Requests.Skip(before).Select(r => r.Contains("CheckoutChangeLogItem") ? "checkout" : r.Contains("Page/ItemList Update") ? "update" : null)
                .Where(c => c != null).ToList();
            Assert.Equal(new[] { "checkout", "update", "checkout" }, calls);
            var entry = Modifications("Items: 1896-S").Single();
            Assert.Equal("SynchronizedServer", (string)entry.Element("Status"));
            Assert.Equal("false", (string)entry.Element("Checked_Out"));
            Assert.Equal("8;MTg5Ni1T;2;", (string)entry.Element("WS_Key"));
        }

        [Fact]
        public void AChangeRepairedOnItsCardShowsTheRepairedValueToTheAdministrator()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME admin repair", _Server.Port);
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.OpenAnotherItem("1900-S Paris Guest Chair, black");
            SyncMoreJobTests.EditDescription("1900-S", "Paris Guest Chair, white");
            // meanwhile another user changes the chair's price on the ERP, which then refuses the change
            SyncMoreJobTests.AnotherUserSetsThePrice(_Server, "1900-S", "199");
            SyncJobTests.OpenSynchronization("Description : Paris Guest Chair, black -> Paris Guest Chair, white");
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_ADMIN_ASK_UPLOAD_MODIFICATION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.UPLOAD_COMPLETED), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Assert.Equal("Paris Guest Chair, white", Modifications("Items: 1900-S").Single().Descendants("New_Value").Single().Value);

            // the user corrects the change on its card and restarts it: the administrator's entry shows the
            // value the ERP got
            SyncMoreJobTests.Pause();
            Screen.Tap("Items: 1900-S Paris Guest Chair, white");
            Assert.True(Screen.WaitForText("row: Unit Price | 199.00"), Screen.Dump());
            Screen.Tap("Description");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type("Description", "Paris Guest Chair, grey");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Description | Paris Guest Chair, grey"), Screen.Dump());
            SyncMoreJobTests.Pause();
            Screen.Tap(Strings.MENU_OFFLINE_REPAIR_RESTART);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_SYNC_FINISHED_OK), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.Equal("Paris Guest Chair, grey", SyncJobTests.ServerDescription(_Server, "1900-S"));
            var entry = Modifications("Items: 1900-S").Single();
            Assert.Equal("SynchronizedServer", (string)entry.Element("Status"));
            Assert.Equal("Paris Guest Chair, grey", entry.Descendants("New_Value").Single().Value);
        }
    }

    /// <summary>
    /// Background synchronisation on (by the ERP's general setting, every minute, in this test's copy of the
    /// stand-in's configuration): an offline change reaches the ERP on the synchroniser's timer.
    /// </summary>
    public class BackgroundSyncJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public BackgroundSyncJobTests()
        {
            _Server = new ErpServerFixture();
            SyncMoreJobTests.ChangeGeneralSetting(_Server, "BackgroundSynchronization", "On", "BackgroundSynchronizationFreqMin", "1");
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        [Fact]
        public void AnOfflineChangeIsSynchronisedOnTheTimer()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME background", _Server.Port);
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.EditDescription("1896-S", "Athens Desk, oak");
            Assert.Equal("Athens Desk", SyncJobTests.ServerDescription(_Server, "1896-S"));
            // the timer runs a minute after the login
            Assert.True(Screen.WaitFor(() => SyncJobTests.ServerDescription(_Server, "1896-S") == "Athens Desk, oak", 120000), Screen.Dump() + string.Join("\n", _Server.Requests.TakeLast(10)));
            Assert.Empty(Screen.Popups);
        }
    }
}
