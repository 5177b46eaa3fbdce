using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using AldeLin.And.Native.Pages;
using AldeLin.GPSTracking;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Widget;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The GPS tracking job: with tracking on for the stand-in's user, after the login the positions the host's
    /// location stand-in gives (the file ALDELIN_GPS_FILE names) are stored and uploaded to page AldeLinCoordinate.
    /// </summary>
    public class GpsJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;
        private readonly string _GpsFile;

        public GpsJobTests()
        {
            _Server = new ErpServerFixture();
            _GpsFile = Path.Combine(Path.GetTempPath(), "aldelin-gps-" + Guid.NewGuid().ToString("N") + ".txt");
            // two positions about 1.1 km apart, each kept by the tracking's distance and time filter; the device
            // standing still between them (the first repeated, the last given again and again) gives nothing new
            File.WriteAllLines(_GpsFile, new[] { "47.4979,19.0402,8", "47.4979,19.0402,8", "47.5079,19.0402,6" });
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", _GpsFile);
            // the stand-in's user gets tracking on in this test's data alone: the stand-in reads its users at its start
            _Server.Stop();
            string users = Path.Combine(_Server.DataFolder, "users.xml");
            var doc = XDocument.Load(users);
            doc.Root.Element("User").Element("UserInfo").SetElementValue("GPSTrackingEnabled", "true");
            doc.Save(users);
            // the customer card's Raise credit limit records the GPS position it runs at
            string fields = Path.Combine(_Server.DataFolder, "tables", "AldeLinField.xml");
            var fieldDoc = XDocument.Load(fields);
            fieldDoc.Root.Elements().First(r => (string)r.Element("PageName") == "CustomerCard" && (string)r.Element("FieldName") == "Raise_Credit_Limit")
                .Add(new XElement("RecordGPS", "true"));
            fieldDoc.Save(fields);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", null);
            File.Delete(_GpsFile);
            _Server.Dispose();
        }

        private XElement[] Coordinates()
        {
            try
            {
                return XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "AldeLinCoordinate.xml")).Root.Elements().ToArray();
            }
            catch (IOException)
            {
                return new XElement[0];
            }
        }

        [Fact]
        public void PositionsOfTheDeviceLandInTheServersCoordinates()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME gps", _Server.Port);

            Assert.True(Screen.WaitFor(() => Coordinates().Length >= 2, 20000), string.Join("\n", _Server.Requests));
            // a later upload (every 2 s) brings no more positions
            Thread.Sleep(3000);
            var rows = Coordinates();
            Assert.Equal(2, rows.Length);
            Assert.Contains(rows, r => (string)r.Element("Latitude") == "47.4979" && (string)r.Element("Longitude") == "19.0402"
                && (string)r.Element("Precision") == "8");
            Assert.Contains(rows, r => (string)r.Element("Latitude") == "47.5079");
            Assert.All(rows, r => Assert.False(string.IsNullOrEmpty((string)r.Element("Device_ID"))));
        }

        /// <summary>The same on a device whose time zone lies west of UTC, its clock hours behind the times stored.</summary>
        [Fact]
        public void PositionsOfADeviceWestOfUtcLandInTheServersCoordinates()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                LoginJobTests.LogInToTheHomeMenu("ACME gps west", _Server.Port);
                Assert.True(Screen.WaitFor(() => Coordinates().Length >= 2, 20000), string.Join("\n", _Server.Requests));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void AFunctionThatRecordsGPSShowsThePositionAndSendsItsStamp()
        {
            PagesJobTests.OpenCustomers("ACME gps stamp", _Server.Port);
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("row: Credit Limit (LCY) | 7,300.25"), Screen.Dump());
            Screen.Tap("Raise credit limit");
            // the current position's view shows the device's position; Use runs the function with it
            Assert.True(Screen.WaitForText("label: " + Strings.CURRENT_GPS_TITLE), Screen.Dump());
            Assert.True(Screen.WaitForText(Strings.CURRENT_GPS_LAST_LOCATION_TIME_BEFORE), Screen.Dump());
            Screen.Tap(Strings.CURRENT_GPS_USE);

            // the stand-in keeps the stamp the function came with
            string stampFile = Path.Combine(_Server.DataFolder, "tables", "AldeLinGPSStamp.xml");
            Func<XElement[]> stamps = () => File.Exists(stampFile) ? XDocument.Load(stampFile).Root.Elements().ToArray() : new XElement[0];
            Assert.True(Screen.WaitFor(() => stamps().Length > 0), Screen.Dump());
            Assert.True(Screen.WaitFor(() => Toast.Shown.Contains("The credit limit of C00040 is now 8300.25.")), string.Join(" / ", Toast.Shown));
            var stamp = stamps().Single();
            Assert.Equal("RaiseCreditLimit", (string)stamp.Element("Function_Name"));
            Assert.Equal("No='C00040'", (string)stamp.Element("Record_Key"));
            Assert.StartsWith("47.", (string)stamp.Element("Latitude"));
            Assert.Equal("19.0402", (string)stamp.Element("Longitude"));
        }

        /// <summary>
        /// In the automatic online/offline mode a login without the server stores the device's positions; once the
        /// server is back, the next position the device gives starts their upload.
        /// </summary>
        [Fact]
        public void PositionsStoredWithoutTheServerGoUpOnceItIsBack()
        {
            // a position every 5 s: the first comes after the login has opened the pages
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var configDoc = XDocument.Load(config);
            configDoc.Descendants().Single(e => e.Name.LocalName == "MinTimeInterval").Value = "5";
            configDoc.Save(config);
            _Server.Start();
            // the first login, with no position given, switches to the automatic mode, which logs out
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", null);
            LoginJobTests.LogInToTheHomeMenu("ACME gps back", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.CONNECTION_MODE_AUTO_ONLINE_OFFLINE);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.AUTO_ONLINE_OFFLINE_LOGIN_NEEDED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is MainActivity && Screen.Dump().Contains("button: " + Strings.LOGIN_BUTTON)), Screen.Dump());
            File.WriteAllLines(_GpsFile, new[] { "48.1,19.0402,8" });
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", _GpsFile);
            _Server.Stop();
            try
            {
                // the login without the server warns and opens the pages disconnected; the first position is stored
                Screen.Tap(Strings.LOGIN_BUTTON);
                Assert.True(Screen.WaitForText(Strings.ERROR_REQUEST_TIMED_OUT), Screen.Dump());
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitFor(() => ActivityHost.Current is PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
                Assert.True(Screen.WaitFor(() => SessionManager.Instance.SettingsByLogin.GetLastGPSLocation() != null, 20000));
                Assert.False(ConnectionStateManager.Inst.IsUploadPossible);
            }
            finally
            {
                _Server.Start();
            }
            Assert.True(Screen.WaitFor(() => ConnectionStateManager.Inst.IsConnected), "the monitor finds the server back");
            // the device moves on: its next position is stored and both go up
            File.AppendAllLines(_GpsFile, new[] { "48.11,19.0402,8" });
            Assert.True(Screen.WaitFor(() => Coordinates().Length >= 2, 30000), string.Join("\n", _Server.Requests));
            Assert.Contains(Coordinates(), r => (string)r.Element("Latitude") == "48.1");
        }

        /// <summary>
        /// A position the device stored and has not sent yet goes up with the next uploads, also where the offline data
        /// holds a later position of its own (kept there as an older version of the app kept them).
        /// </summary>
        [Fact]
        public void APositionNotYetSentIsKeptUntilItGoesUp()
        {
            // the first login, with no position given: the login's store keeps one not yet sent, the offline data a later one
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", null);
            LoginJobTests.LogInToTheHomeMenu("ACME gps kept", _Server.Port);
            var now = DateTime.UtcNow;
            SessionManager.Instance.SettingsByLogin.InsertGPSTrackingPosition(new GPSTrackingPosition(now.AddMinutes(-2), 19.0402, 47.3, 8));
            var offlineData = typeof(Database.DatabaseManagerBase<object>).GetField("_GPSTrackingDbManager", BindingFlags.NonPublic | BindingFlags.Instance);
            ((Database.IGPSTrackingDBManager<object>)offlineData.GetValue(SessionManager.Instance.DatabaseManager))
                .InsertPosition(new GPSTrackingPosition(now.AddMinutes(-1), 19.0402, 47.2, 8));

            // the app starts again and logs in, the offline data kept, with the device's positions: all of them go up
            Environment.SetEnvironmentVariable("ALDELIN_GPS_FILE", _GpsFile);
            LoginJobTests.RestartAndLogInAgain();
            Assert.True(Screen.WaitFor(() => Coordinates().Length >= 4, 30000), string.Join("\n", Coordinates().Select(r => (string)r.Element("Latitude"))));
            Assert.Equal(new[] { "47.2", "47.3", "47.4979", "47.5079" }, Coordinates().Select(r => (string)r.Element("Latitude")).OrderBy(l => l));
            // what went up from the offline data is gone from it
            Assert.Empty(SessionManager.Instance.DatabaseManager.GetGPSTrackingPositions(DateTime.UtcNow));
        }
    }
}
