using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AldeLin.And.Native.Pages;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Views;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The login modes job: a configuration shared as a QR code (made by the QR code service stand-in).
    /// </summary>
    public class LoginModesJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public LoginModesJobTests()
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
        public void AConfigurationSharedAsQRShowsItsCode()
        {
            using (Process service = StartStandIn("QRCodeService.dll", "ALDELIN_QRCODE_URL", "/v1/create-qr-code/"))
            {
                LoginJobTests.AddConfiguration("ACME QR", "127.0.0.1:" + _Server.Port, "Admin#2026");
                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
                Screen.Tap("ACME QR");
                Screen.Tap("ACME QR/edit");
                Screen.Tap(Strings.SETTINGS_ACTIONS);
                int viewed = ActivityHost.Viewed.Count;
                Screen.Tap(Strings.SHARE_QR_CODE);

                // the device's viewer shows the service's picture
                Assert.True(Screen.WaitFor(() => ActivityHost.Viewed.Count > viewed), Screen.Dump());
                string picture = ActivityHost.Viewed.Last().Data.Path;
                Assert.Equal("image/*", ActivityHost.Viewed.Last().Type);
                Screen.Tap(Strings.CANCEL_BUTTON_TEXT);

                // another device scans it with the list's QR button: the editor opens on the configuration, without its password
                Environment.SetEnvironmentVariable("ZXING_CAMERA_IMAGE", picture);
                Screen.Tap("QR");
                Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": [ACME QR]"), Screen.Dump());
                Assert.Contains("entry " + Strings.LOGIN_SERVER + ": [127.0.0.1:" + _Server.Port + "]", Screen.Dump());
                Assert.Contains("entry " + Strings.LOGIN_PASSWORD + ": []", Screen.Dump());
                Screen.Type(Strings.LOGIN_CONFIG_TITLE, "ACME QR scanned");
                Screen.Type(Strings.LOGIN_PASSWORD, "Admin#2026");
                Screen.Tap(Strings.MENU_SAVE);
                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
                Assert.Equal("ERP", LoginConfigurationManager.Instance.Get("ACME QR scanned").Instance);
                service.Kill();
            }
        }

        /// <summary>The mode the user left the app in (offline) is the one the next login starts in.</summary>
        [Fact]
        public void TheNextLoginStartsInTheLastMode()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME last mode", _Server.Port);
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_GO_OFFLINE);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("image: IsOfflineImage"), Screen.Dump());
            Screen.Press(Keycode.Back);
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity), Screen.Dump());

            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            // the home menu offers the offline pages alone
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Inventory")), Screen.Dump());
            Assert.Contains("image: IsOfflineImage", Screen.Dump());
            Assert.DoesNotContain("row: Sales", Screen.Dump());
            Assert.Equal(CurrentConnectionMode.Offline, ConnectionStateManager.Inst.CurrentConnectionMode);
        }

        /// <summary>
        /// O365: a configuration file for an O365 account (as an administrator hands it out) is imported from the list;
        /// saving it signs in through MSAL (the sign-in stand-in answers the account it names) and the ERP stand-in takes
        /// the token as Bearer and tells the user's ID; the login signs in again and reaches the home menu.
        /// </summary>
        [Fact]
        public void AnO365ConfigurationSignsInAndReachesTheHomeMenu()
        {
            using (Process signIn = StartStandIn("SignIn.dll", "ALDELIN_O365_SIGNIN", ""))
            {
                ImportTheO365Configuration("ACME O365");
                var saved = LoginConfigurationManager.Instance.Get("ACME O365");
                Assert.Equal("ADMIN", saved.O365UserID);
                Assert.Equal("admin@acme.example", saved.O365User);

                LogInWithO365();
                Assert.Contains(_Server.Requests, line => line.Contains(" GetUserID -> 200"));
                LoginJobTests.WaitForTheStartUp();
                signIn.Kill();
            }
        }

        /// <summary>
        /// The PIN of an O365 login: set in the app settings after the first login; later, with neither the sign-in service nor the
        /// server to be reached, the sign-in fails, the login offers to go on offline, and the PIN opens the device's copy.
        /// </summary>
        [Fact]
        public void WithoutTheSignInThePINOpensTheOfflineData()
        {
            using (Process signIn = StartStandIn("SignIn.dll", "ALDELIN_O365_SIGNIN", ""))
            {
                ImportTheO365Configuration("ACME O365 PIN");
                LogInWithO365();
                LoginJobTests.WaitForTheStartUp();
                // the PIN is set in the app settings (the login's offer was answered No)
                BarcodeJobTests.OpenSettings();
                Screen.Tap(Strings.PIN_SETUP);
                Screen.Type(Strings.PIN_PLEASE_PROVIDE_PIN, "2468");
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitForText(Strings.PIN_RE_ENTER_PIN), Screen.Dump());
                Screen.Type(Strings.PIN_RE_ENTER_PIN, "2468");
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitFor(() => LoginConfigurationManager.Instance.Get("ACME O365 PIN").O365PIN == "2468"), Screen.Dump());
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
                LoginJobTests.WaitForTheStartUp();
                Screen.Press(Keycode.Back);
                Screen.Tap(Strings.LOG_OUT_TEXT);
                Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity), Screen.Dump());
                signIn.Kill();
            }

            _Server.Stop();
            try
            {
                // the password is not saved (the PIN took its place): the lock screen signs in to Office 365
                Screen.Tap(Strings.LOGIN_BUTTON);
                Assert.True(Screen.WaitForText(Strings.PIN_UNLOCK_O365), Screen.Dump());
                Screen.Tap(Strings.PIN_UNLOCK);
                Assert.True(Screen.WaitForText(Strings.O365_AUTH_FAILED_RELOGIN), Screen.Dump());
                Screen.Tap(Strings.YES_BUTTON_TEXT);
                Screen.Type(Strings.PROVIDE_O365_PIN, "1357");
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitForText(Strings.INVALID_PIN), Screen.Dump());
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Screen.Type(Strings.PROVIDE_O365_PIN, "2468");
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                // the device's copy opens offline (the PIN setup was offered once, at the first login)
                Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Inventory")), Screen.Dump());
                Assert.Contains("image: IsOfflineImage", Screen.Dump());
                LoginJobTests.WaitForTheStartUp();
            }
            finally
            {
                _Server.Start();
            }
        }

        /// <summary>Imports an O365 configuration for admin@acme.example from a file picked in the list, and saves it.</summary>
        private void ImportTheO365Configuration(string name)
        {
            string file = Path.Combine(Path.GetTempPath(), "acme-o365-" + Guid.NewGuid().ToString("N") + ".xml");
            var imported = new ImportedLoginConfigurationsXml();
            imported.LoginConfiguration.Add(new LoginConfiguration
            {
                ConfigurationName = name, Server = "127.0.0.1:" + _Server.Port, Instance = "ERP", Company = "ACME", SSL = false, SavePassword = true,
                IsO365Auth = true, O365TenantID = "acme.example", O365AppID = "5f0c7a3e-8d52-4a8e-9a43-2c1a9b7e6d10",
                O365RedirectUri = "msauth://com.aldelin.erp/callback", O365AppIDUri = "https://erp.acme.example", O365User = "admin@acme.example"
            });
            File.WriteAllText(file, imported.ReadAsString());
            ActivityHost.ExternalIntent = (activity, intent, code) =>
            {
                if (intent.Action != global::Android.Content.Intent.ActionGetContent)
                    return false;
                ActivityHost.DeliverResult(activity, code, Result.Ok, new global::Android.Content.Intent().SetData(global::Android.Net.Uri.FromFile(new Java.IO.File(file))));
                return true;
            };
            try
            {
                // the login page's button shows the chosen configuration and opens the list
                using (var appDb = Utils.MNPlatform.Inst.CreateAppDBManager())
                    Screen.Tap(appDb.LoadSetting("LoginConfigSelectedName"));
                Screen.Tap(Strings.MENU_IMPORT);
                Assert.True(Screen.WaitForText("entry " + Strings.LOGIN_CONFIG_TITLE + ": [" + name + "]"), Screen.Dump());
                Screen.Tap(Strings.MENU_SAVE);
                Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            }
            finally
            {
                ActivityHost.ExternalIntent = null;
            }
        }

        private static void LogInWithO365()
        {
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.AnswerThePinOffer();
        }

        /// <summary>A stand-in (its dll beside the tests) on a free port of this machine; the setting points the app at it.</summary>
        private static Process StartStandIn(string dll, string setting, string path)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            start.ArgumentList.Add(port.ToString());
            var process = Process.Start(start);
            process.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable(setting, "http://127.0.0.1:" + port + path);
            return process;
        }
    }
}
