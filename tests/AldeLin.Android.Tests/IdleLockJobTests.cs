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
    /// The idle lock: with a login whose password is not saved, the app left in the background for longer than the
    /// server's lock wait interval shows the lock screen when it comes back; the password unlocks it.
    /// </summary>
    public class IdleLockJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public IdleLockJobTests()
        {
            _Server = new ErpServerFixture();
            SendLockWaitInterval("0.1");
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>
        /// Away longer than the lock wait interval (0.1 minutes): back in the app, the lock screen asks for the
        /// password; a wrong one is refused by the server with the code's message, the right one shows the home menu.
        /// </summary>
        [Fact]
        public void TheLockShowsAfterTheIdleTimeAndThePasswordUnlocks()
        {
            SettingsJobTests.LogInWithTheLock("ACME idle", _Server.Port);
            ActivityHost.Background(TimeSpan.FromSeconds(7));
            SettingsJobTests.Unlock("wrong");
            Assert.True(Screen.WaitForText(Strings.ERROR_LOGIN_AUTHENTICATION), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            SettingsJobTests.Unlock("Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            Assert.IsType<And.Native.Pages.PagesView>(ActivityHost.Current);
        }

        /// <summary>
        /// Back within the interval the app stays open; back after it, the lock screen's Log out ends the session and
        /// the login page shows.
        /// </summary>
        [Fact]
        public void BackSoonNoLockAndTheLocksLogOutEndsTheSession()
        {
            SettingsJobTests.LogInWithTheLock("ACME idle out", _Server.Port);
            ActivityHost.Background(TimeSpan.FromSeconds(1));
            Screen.WaitFor(() => false, 1000);
            Assert.Empty(Screen.Popups);

            ActivityHost.Background(TimeSpan.FromSeconds(7));
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && Screen.Dump().Contains("label: " + Strings.PIN_ENTER_PASSWORD)), Screen.Dump());
            int before = _Server.Requests.Count;
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity && Screen.Dump().Contains("button: " + Strings.LOGIN_BUTTON)), Screen.Dump());
            Assert.True(Screen.WaitFor(() => _Server.Requests.Skip(before).Any(r => r.Contains("Logout"))), string.Join("\n", _Server.Requests));
        }

        /// <summary>The server's lock wait interval (minutes) in the stand-in's data copy.</summary>
        private void SendLockWaitInterval(string minutes)
        {
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            doc.Root.Element(ns + "InitConfig").Element(ns + "GeneralSetting").Element(ns + "LockWaitInterval").Value = minutes;
            doc.Save(config);
            _Server.Start();
        }
    }
}
