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
    public class LoginModesJobTests : IClassFixture<ErpServerFixture>, IDisposable
    {
        private readonly ErpServerFixture _Server;

        public LoginModesJobTests(ErpServerFixture server)
        {
            _Server = server;
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
        }

        [Fact]
        public void AConfigurationSharedAsQRShowsItsCode()
        {
            using (Process service = StartQRCodeService())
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

        /// <summary>The QR code service stand-in on a free port; the caller's setting points at it.</summary>
        private static Process StartQRCodeService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QRCodeService.dll"));
            start.ArgumentList.Add(port.ToString());
            var process = Process.Start(start);
            process.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("ALDELIN_QRCODE_URL", "http://127.0.0.1:" + port + "/v1/create-qr-code/");
            return process;
        }
    }
}
