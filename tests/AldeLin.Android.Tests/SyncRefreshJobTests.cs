/*
 * Drives the running app end to end against a test ERP server. The flow logs in, goes offline,
 * edits an item's description, uploads it from the synchronisation view, accepts the offered
 * refresh and closes the view while the refresh still runs. The constructor starts the server
 * fixture and launches MainActivity. Dispose closes the app before disposing the server. The steps
 * reuse helpers of the other job test classes and run in this order, each one waiting for the
 * screen the previous step leaves.
 */
using System;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The offline data's refresh the synchronisation view offers after an upload: the user may close the view
    /// while it runs.
    /// </summary>
    public class SyncRefreshJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SyncRefreshJobTests()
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
        public void TheSynchronisationViewClosedDuringItsRefreshShowsNoError()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME sync refresh", _Server.Port);
            PrintJobTests.GoOfflineAndOpenTheAthensDesk();
            SyncMoreJobTests.EditDescription("1896-S", "Athens Desk, oak");
            SyncJobTests.OpenSynchronization("Description : Athens Desk -> Athens Desk, oak");
            Screen.Tap(Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            // the download asks once more, as at a login; the user closes the view while it runs
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count > 0 && Screen.Dump().Contains(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH)), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            // This holds while the refresh is still running, so the Close tap below lands
            // mid-refresh.
            Assert.True(Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress, "the refresh runs");
            Screen.Tap("Close");
            // Waits until the background work ends and the home menu row is back.
            Assert.True(Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Inventory | Items"), Screen.Dump());
            // After a pause, no popup may have appeared, and the server must hold the edited
            // description uploaded before the refresh.
            SyncMoreJobTests.Pause();
            Assert.Empty(Screen.Popups);
            Assert.Equal("Athens Desk, oak", SyncJobTests.ServerDescription(_Server, "1896-S"));
        }
    }
}
