using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// More of the app settings: the PIN set up in the settings, the settings saved to and loaded from the server,
    /// the server's theme, the questionnaire, the error report.
    /// </summary>
    public class SettingsMoreJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public SettingsMoreJobTests()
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
        /// PIN setup in the settings: a PIN under four digits is refused with the code's message; the PIN entered twice
        /// is saved with the login configuration and the button offers its reset. The main menu's lock then asks for
        /// the PIN: a wrong one counts down the tries, the right one unlocks.
        /// </summary>
        [Fact]
        public void APinSetUpInTheSettingsUnlocksTheApp()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME pin", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.PIN_SETUP);
            Assert.True(Screen.WaitForText("entry " + Strings.PIN_PLEASE_PROVIDE_PIN), Screen.Dump());
            Screen.Type(Strings.PIN_PLEASE_PROVIDE_PIN, "12");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(string.Format(Strings.PIN_LEAST_NUMBER, 4)), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            Screen.Type(Strings.PIN_PLEASE_PROVIDE_PIN, "1234");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("entry " + Strings.PIN_RE_ENTER_PIN), Screen.Dump());
            Screen.Type(Strings.PIN_RE_ENTER_PIN, "1234");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && Screen.Dump().Contains("button: " + Strings.PIN_RESET)), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Equal("1234", Login.LoginConfigurationManager.Instance.Get("ACME pin").PIN);

            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.LOCK);
            Assert.True(Screen.WaitForText("entry " + Strings.PIN_ENTER_PIN), Screen.Dump());
            // a wrong PIN uses up one of the three tries, the right one unlocks
            Screen.Type(Strings.PIN_ENTER_PIN, "9999");
            Screen.Tap(Strings.PIN_UNLOCK);
            Assert.True(Screen.WaitForText("label: " + string.Format(Strings.PIN_TRY_LEFT, 2)), Screen.Dump());
            Screen.Type(Strings.PIN_ENTER_PIN, "1234");
            Screen.Tap(Strings.PIN_UNLOCK);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Screen.Dump().Contains("row: Sales")), Screen.Dump());
        }

        /// <summary>
        /// The device settings saved to the server (Export device settings, Save app settings to server) are stored by
        /// the ERP stand-in for the user; loaded from the server later (Import device settings, Load app settings from
        /// server) they bring back the scanner chosen when they were saved.
        /// </summary>
        [Fact]
        public void TheSettingsSavedToTheServerLoadBack()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME server settings", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap("Camera");
            Ok();
            Assert.True(Screen.WaitFor(() => Barcode.BarcodeManager.IsCameraMode), Screen.Dump());

            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.DEVICE_SETTINGS_EXPORT);
            Screen.Tap(Strings.APPSETTINGS_SAVE_TO_SERVER);
            Assert.True(Screen.WaitForText("row: Barcode settings"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            string saved = Path.Combine(_Server.DataFolder, "appsettings", "ADMIN.xml");
            Assert.True(Screen.WaitFor(() => File.Exists(saved) && !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress && Screen.Popups.Count == 1), Screen.Dump());
            Assert.Contains("<ScannerMode>" + (int)Barcode.BarcodeScannerMode.Camera + "</ScannerMode>", File.ReadAllText(saved));

            // the scanner changed back, then the server's settings loaded
            Screen.Tap(Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC);
            Ok();
            Assert.True(Screen.WaitFor(() => !Barcode.BarcodeManager.IsCameraMode), Screen.Dump());
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.DEVICE_SETTINGS_IMPORT);
            Screen.Tap(Strings.APPSETTINGS_LOAD_FROM_SERVER);
            Assert.True(Screen.WaitForText("row: Barcode settings"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.DEVICE_SETTINGS_APPLY_CONFIG_RELOGIN), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());

            // they apply at the next login
            Screen.Tap("AppClose");
            Screen.Tap(Strings.LOG_OUT_TEXT);
            Assert.True(Screen.WaitForText("button: " + Strings.LOGIN_BUTTON), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.NO_BUTTON_TEXT), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales") && Barcode.BarcodeManager.IsCameraMode), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
        }

        /// <summary>
        /// The server's theme: the colours the configuration sends (here the buttons' background) colour the screens
        /// after the login (the dialogs' buttons) and the login screen at the next start.
        /// </summary>
        [Fact]
        public void TheServersColoursShowOnTheScreens()
        {
            SendColour("ButtonTitleBackground", 200);
            var red = Xamarin.Forms.Color.FromRgb(200, 30, 40);
            Assert.NotEqual(red, Buttons(((MainActivity)ActivityHost.Current).App.MainPage).First(b => b.Text == Strings.LOGIN_BUTTON).BackgroundColor);

            LoginJobTests.LogInToTheHomeMenu("ACME theme", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Equal(red, Buttons(Screen.Popups[0]).First(b => b.Text == Strings.OK_BUTTON_TEXT).BackgroundColor);
            Ok();

            LoginJobTests.CloseApp();
            ActivityHost.Launch<MainActivity>();
            Assert.True(Screen.WaitForText("button: " + Strings.LOGIN_BUTTON), Screen.Dump());
            Screen.WaitFor(() => false, 500);
            Assert.Equal(red, Buttons(((MainActivity)ActivityHost.Current).App.MainPage).First(b => b.Text == Strings.LOGIN_BUTTON).BackgroundColor);
        }

        /// <summary>
        /// The questionnaire: the login screen asks the licence server for one a few seconds after it shows; the licence
        /// server cannot be reached: the code logs the failure to its trace, shows nothing and does not note the day's
        /// check as done (it asks again at the next start).
        /// </summary>
        [Fact]
        public void TheQuestionnaireCheckFailsQuietlyWithoutTheLicenceServer()
        {
            string trace = Path.Combine(Application.Context.FilesDir.AbsolutePath, "AldeLinTrace.txt");
            long before = File.Exists(trace) ? new FileInfo(trace).Length : 0;
            Assert.True(Screen.WaitFor(() => TraceSince(trace, before).Contains("LicenseServiceCaller.GetQuestionnaire"), 30000), TraceSince(trace, before));
            Assert.Contains("license.example", TraceSince(trace, before));
            Screen.WaitFor(() => false, 500);
            Assert.Empty(Screen.Popups);
            Assert.Contains("button: " + Strings.LOGIN_BUTTON, Screen.Dump());
            using (var db = MNPlatform.Inst.CreateAppDBManager())
                Assert.Equal(DateTime.MinValue, db.LoadSettingDateTime(Database.KnownSetting.QuestionnaireCheckDate));
        }

        /// <summary>What the trace file got after the given length.</summary>
        private static string TraceSince(string trace, long length)
        {
            if (!File.Exists(trace))
                return string.Empty;
            using (var stream = new FileStream(trace, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.Position = Math.Min(length, stream.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// The error report: a configuration whose colour names no colour area fails the login with the code's error
        /// (the theme's parser refuses it); the error is written to the app's trace, and the app data exported later
        /// from the settings (after a login with the server's data mended) holds that trace.
        /// </summary>
        [Fact]
        public void AnErrorAtTheLoginIsWrittenToTheTraceAndExported()
        {
            SendColour("Sky", 200);
            LoginJobTests.AddConfiguration("ACME error", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("Requested value 'Sky' was not found."), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);

            // with the server's colour mended the login goes through; the app data exported holds the trace
            SendColour(null, 0);
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.AnswerThePinOffer();
            LoginJobTests.WaitForTheStartUp();
            BarcodeJobTests.OpenSettings();
            lock (ActivityHost.Shared) ActivityHost.Shared.Clear();
            Screen.Tap(Strings.EXPORT_APP_DATA);
            Assert.True(Screen.WaitFor(() => { lock (ActivityHost.Shared) return ActivityHost.Shared.Count == 1; }), Screen.Dump());
            string zip = Directory.GetFiles(Environment.GetEnvironmentVariable("ALDELIN_ANDROID_ROOT"), "AldeLin.zip", SearchOption.AllDirectories)
                .Single(f => f.Contains(Path.DirectorySeparatorChar + "temp" + Path.DirectorySeparatorChar));
            using (var archive = ZipFile.OpenRead(zip))
            using (var reader = new StreamReader(archive.Entries.Single(e => e.Name == "AldeLinTrace.txt").Open()))
                Assert.Contains("Requested value 'Sky' was not found.", reader.ReadToEnd());
            Ok();
        }

        /// <summary>
        /// The configuration of this test's data sends a colour, or none (the stand-in reads its data at its start).
        /// </summary>
        private void SendColour(string area, int red)
        {
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            doc.Root.Element(ns + "InitConfig").Element(ns + "Colors")?.Remove();
            if (area != null)
                doc.Root.Element(ns + "InitConfig").Element(ns + "Logos").AddAfterSelf(new XElement(ns + "Colors",
                new XElement(ns + "Color", new XElement(ns + "ColorArea", area),
                    new XElement(ns + "ColorRed", red), new XElement(ns + "ColorGreen", 30), new XElement(ns + "ColorBlue", 40))));
            doc.Save(config);
            _Server.Start();
        }

        /// <summary>The buttons on a page, in their order.</summary>
        private static IEnumerable<Xamarin.Forms.Button> Buttons(Xamarin.Forms.Element element)
        {
            if (element is Xamarin.Forms.Button button)
                yield return button;
            foreach (var child in ((Xamarin.Forms.IElementController)element).LogicalChildren)
                foreach (var b in Buttons(child))
                    yield return b;
        }

        private static void Ok()
        {
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }
    }
}
