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
    /// Offline work and its synchronisation: the offline Items open from the local database, an edit there goes
    /// to the change log, and the synchronisation view uploads it to the ERP stand-in.
    /// </summary>
    public class SyncJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SyncJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        private string ServerDescription(string no) => ServerDescription(_Server, no);

        /// <summary>The Description of the stand-in's item of the No.</summary>
        internal static string ServerDescription(ErpServerFixture server, string no)
        {
            var table = XDocument.Load(Path.Combine(server.DataFolder, "tables", "Item.xml"));
            return table.Root.Elements("Record").Where(r => (string)r.Element("No") == no).Select(r => (string)r.Element("Description")).FirstOrDefault();
        }

        [Fact]
        public void AnItemEditedOfflineReachesTheServerByTheSynchronisation()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME sync", _Server.Port);
            // the offline list and card open from the local database; the edit goes to the change log
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            Screen.Tap("Description");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0), Screen.Dump());
            Screen.Type("Description", "Athens Desk, oak");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Description | Athens Desk, oak"), Screen.Dump());
            // the card's title shows the stored card once the update is in the change log
            Assert.True(Screen.WaitForText("label: 1896-S Athens Desk, oak"), Screen.Dump());
            Assert.Equal("Athens Desk", ServerDescription("1896-S"));

            // offline, the list's Refresh and its filter read the device's rows (the edit), with no call to the server
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Screen.Press(global::Android.Views.Keycode.Back);
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            int before = _Server.Requests.Count;
            Screen.Tap("Refresh");
            ReadFromTheDevice(before);
            System.Threading.Thread.Sleep(800);
            Screen.Tap("Filter");
            Assert.True(Screen.WaitForText("label: Description", 10000), Screen.Dump());
            Screen.Type("Description", "Athens");
            Screen.Tap("Apply");
            ReadFromTheDevice(before);

            // the synchronisation view lists the change and its upload replays it to the server
            Synchronize("Description : Athens Desk -> Athens Desk, oak");
            Assert.True(Screen.WaitFor(() => ServerDescription("1896-S") == "Athens Desk, oak"), Screen.Dump());
        }

        /// <summary>Once the list's work has ended: no box, the device's edited row, and no list read from the server since before.</summary>
        private void ReadFromTheDevice(int before)
        {
            System.Threading.Thread.Sleep(1000);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Assert.Contains("row: 1896-S Athens Desk, oak", Screen.Dump());
            Assert.DoesNotContain(_Server.Requests.Skip(before), r => r.Contains("/Page/ItemList ReadMultiple"));
        }

        /// <summary>Opens the synchronisation view, which lists the change, and uploads the pending changes (no refresh after).</summary>
        internal static void Synchronize(string change)
        {
            OpenSynchronization(change);
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
        }

        /// <summary>The main menu's Synchronize: the synchronisation view lists the pending change.</summary>
        internal static void OpenSynchronization(string change)
        {
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_SYNC);
            Assert.True(Screen.WaitForText(change), Screen.Dump());
        }
    }
}
