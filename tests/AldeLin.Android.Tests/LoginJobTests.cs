using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using AldeLin.And.Native.Pages;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The ERP server stand-in on a free port of this machine, serving a copy of its data folder; the
    /// Android host's storage in a fresh folder. Each test starts its own: no test sees what another wrote.
    /// </summary>
    public sealed class ErpServerFixture : IDisposable
    {
        private Process _Process;
        private readonly string _Folder;
        // the settings (environment variables) as the test found them: the device's storage and stand-in devices it set end with it
        private readonly System.Collections.IDictionary _Settings = Environment.GetEnvironmentVariables();

        public ErpServerFixture()
        {
            _Folder = Path.Combine(Path.GetTempPath(), "aldelin-android-tests-" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(_Folder, "data");
            CopyFolder(Path.Combine(RepoRoot(), "stubs", "ErpServer", "data"), data);
            Environment.SetEnvironmentVariable("ALDELIN_ANDROID_ROOT", Path.Combine(_Folder, "device"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public int Port { get; }

        /// <summary>Starts the stand-in on its port and data folder (again, after Stop: the server comes back).</summary>
        public void Start()
        {
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ErpServer.dll"));
            start.ArgumentList.Add(Port.ToString());
            start.ArgumentList.Add(DataFolder);
            _Process = Process.Start(start);
            // it listens once it has printed its first line; then it prints one line per request it answers
            var listening = new ManualResetEventSlim();
            _Process.OutputDataReceived += (sender, e) =>
            {
                listening.Set();
                if (e.Data != null)
                    Requests.Enqueue(e.Data);
            };
            _Process.BeginOutputReadLine();
            listening.Wait(TimeSpan.FromSeconds(30));
        }

        /// <summary>The lines the stand-in printed: "time verb path method -> status" for each request.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        /// <summary>The stand-in's data folder, which it updates as the client writes.</summary>
        public string DataFolder => Path.Combine(_Folder, "data");

        /// <summary>Stops the stand-in: the server goes away.</summary>
        public void Stop()
        {
            _Process.Kill();
            _Process.WaitForExit();
        }

        public void Dispose()
        {
            if (!_Process.HasExited)
                Stop();
            foreach (string name in Environment.GetEnvironmentVariables().Keys)
                Environment.SetEnvironmentVariable(name, (string)_Settings[name]);
        }

        private static string RepoRoot([CallerFilePath] string path = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// The login job as a new user does it: MainActivity starts (PlatformCreator, the login page and
    /// its controller), a login configuration is added in the configurations dialog, and the login
    /// downloads the configuration and opens the pages with the home menu.
    /// </summary>
    public class LoginJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public LoginJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            CloseApp();
            _Server.Dispose();
        }

        /// <summary>Closes the app as a test leaves it.</summary>
        internal static void CloseApp()
        {
            // the connection monitor ends with the app's process on a device: here its checks of this test's server (which
            // the fixture stops after this) would leave it offline, and the next login's calls would fail at once as timed
            // out; it stops first, so that a check already started ends while the server still answers
            WebService.ConnectionStateMonitor.Instance.Stop();
            // the app's background work (one at a time in this process) ends with the app on a device: here the next test
            // would find it still running (a licence check waits for its name lookup up to the call's timeout)
            Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress, 180000);
            // the last steps of a page's work (a card's update after a tap) run on the UI thread: they too end with the app,
            // not in the next test's (the host's resources are gone once it shuts down)
            Screen.WaitFor(() => false, 1000);
            // the dialogs a test leaves open close with the app (the popup stack outlives the activities in this process);
            // a dialog whose button was pressed last hides itself first (removed here too, its own hiding would fail); a
            // box removed here answers as one closed by Back, and what its answer opens (the login's password) closes too
            Screen.WaitFor(() => PopupHelper.Instance.PopupStack.Count == 0, 2000);
            for (int round = 0; round < 5 && PopupHelper.Instance.PopupStack.Count > 0; round++)
            {
                foreach (var popup in PopupHelper.Instance.PopupStack.Reverse().ToList())
                {
                    var closing = PopupHelper.Instance.Remove(popup);
                    Screen.WaitFor(() => closing.IsCompleted);
                }
                Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress, 180000);
                Screen.WaitFor(() => PopupHelper.Instance.PopupStack.Count > 0, 1000);
            }
            // the background synchroniser ends with the app's process too: here its timer would synchronise the next test's
            // changes, and a synchronisation view left open would keep it from starting at the next login
            Synchronization.BackgroundSynchronizer.Instance.Stop(false, false);
            Screen.WaitFor(() => true);
            Synchronization.BackgroundSynchronizer.Destroy();
            // so does the GPS tracking: here its location updates would take the next test's positions before its login
            SessionManager.Instance?.GPSTrackingManager?.Stop();
            ActivityHost.Shutdown();
            WebService.ConnectionStateMonitor.Instance.Reset(false);
        }

        internal static void AddConfiguration(string name, string server, string password, bool savePassword = true)
        {
            // the configuration selector of the login page shows the selected configuration; saving the new one selects it
            Screen.Tap(SelectedConfigurationName());
            Screen.Tap(Strings.LIST_TOOLBAR_TITLE_ADD);
            Screen.Type(Strings.LOGIN_CONFIG_TITLE, name);
            Screen.Type(Strings.LOGIN_SERVER, server);
            Screen.Type(Strings.LOGIN_INSTANCE, "ERP");
            Screen.Type(Strings.LOGIN_COMPANY, "ACME");
            Screen.Type(Strings.LOGIN_USERNAME, "ADMIN");
            Screen.Type(Strings.LOGIN_PASSWORD, password);
            // the stand-in answers plain HTTP: SSL, on for a new configuration, is switched off
            Screen.Tap(Strings.LOGIN_SSL);
            if (!savePassword)
                Screen.Tap(Strings.LOGIN_SAVE);
            Screen.Tap(Strings.MENU_SAVE);
        }

        private static string SelectedConfigurationName()
        {
            using (var appDb = MNPlatform.Inst.CreateAppDBManager())
                return appDb.LoadSetting("LoginConfigSelectedName");
        }

        internal static void LogInToTheHomeMenu(string name, int port)
        {
            AddConfiguration(name, "127.0.0.1:" + port, "Admin#2026");
            // the check of the new configuration passes: it is saved and chosen, and the dialogs close
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);

            // a new device has none of the configuration's offline data: the login asks to download it
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            // the licence server cannot be reached: the check fails and the first failure starts the grace period
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Assert.Contains(string.Format(Strings.LICENSE_FAILED_GRACE_PERIOD, 14), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);

            // the home menu shows the categories of the configuration's menu pages; a category opens to its pages
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            AnswerThePinOffer();
            Screen.Tap("Sales");
            Assert.True(Screen.WaitForText("row: Sales | Customers"), Screen.Dump());
            WaitForTheStartUp();
        }

        /// <summary>A configuration's first login offers a PIN for its next logins: none is set.</summary>
        internal static void AnswerThePinOffer()
        {
            Assert.True(Screen.WaitForText(Strings.PIN_SET), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains(Strings.PIN_SET)), Screen.Dump());
        }

        /// <summary>
        /// The pages' start-up work runs under their progress, which covers the screen, and a card row's edit under the
        /// row's own progress: the user waits for them (the app runs one action at a time and refuses another started
        /// meanwhile). The start-up actions run one after another, each as a work of its own that the last one's end starts
        /// on the UI thread; a work is no longer in progress a moment before its end gets there: the app has to stay quiet
        /// for a while.
        /// </summary>
        internal static void WaitForTheStartUp()
        {
            var quietSince = DateTime.MaxValue;
            Assert.True(Screen.WaitFor(() =>
            {
                string screen = Screen.Dump();
                if (Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress || screen.Contains("label: " + Strings.PLEASE_WAIT)
                    || screen.Contains("  updating"))
                    quietSince = DateTime.MaxValue;
                else if (quietSince == DateTime.MaxValue)
                    quietSince = DateTime.UtcNow;
                return DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(300);
            }), Screen.Dump());
        }

        /// <summary>The pages' close, answered Log out: the login page shows.</summary>
        internal static void LogOut()
        {
            Screen.Tap("AppClose");
            Assert.True(Screen.WaitForText(Strings.LOG_OUT_MESSAGE), Screen.Dump());
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity && Screen.Dump().Contains("button: " + Strings.LOGIN_BUTTON)), Screen.Dump());
        }

        /// <summary>The app closes and starts again; the login of the configuration chosen, its offline data not refreshed.</summary>
        internal static void RestartAndLogInAgain()
        {
            CloseApp();
            ActivityHost.Launch<MainActivity>();
            Screen.WaitFor(() => false, 500);
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.NO_BUTTON_TEXT), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            WaitForTheStartUp();
        }

        [Fact]
        public void LoginDownloadsTheConfigurationAndShowsTheHomeMenu()
        {
            LogInToTheHomeMenu("ACME", _Server.Port);
            // no scanner was chosen on this device: the login starts the platform's default, the broadcast scanner
            Assert.True(Barcode.BarcodeManager.IsDeviceSpecificMode);
        }

        /// <summary>
        /// The list job: a menu page opens from the home menu as a list of the server's records, and a row
        /// opens the record's card.
        /// </summary>
        [Fact]
        public void CustomersListShowsTheRowsAndARowOpensItsCard()
        {
            LogInToTheHomeMenu("ACME list", _Server.Port);

            // the list opens with the customers the server holds, each row its first and second line
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Assert.Contains("row: C00020 Trey Research | Chicago", Screen.Dump());
            Assert.Empty(Screen.Popups);

            // a row opens its customer's card with the record's fields
            Screen.Tap("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            Assert.Contains("row: City | Chicago", Screen.Dump());
            Assert.Contains("row: Salesperson Code | Peter Saddow", Screen.Dump());
        }

        [Fact]
        public void WrongPasswordShowsTheCredentialsError()
        {
            // saving checks the configuration against the server, which refuses the password; it is saved anyway
            AddConfiguration("ACME wrong", "127.0.0.1:" + _Server.Port, "wrong");
            Assert.True(Screen.WaitForText(Strings.ERROR_LOGIN_AUTHENTICATION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            Screen.Tap(Strings.LOGIN_BUTTON);

            Assert.True(Screen.WaitForText(Strings.ERROR_LOGIN_AUTHENTICATION), Screen.Dump());
            Assert.IsNotType<PagesView>(ActivityHost.Current);
        }

        [Fact]
        public void AnEmptyServerIsRefused()
        {
            AddConfiguration("ACME no server", "", "Admin#2026");

            Assert.Contains(Strings.ERROR_LOGIN_SERVER_MANDATORY, Screen.Dump());
        }
    }
}
