using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Widget;
using Firebase.Messaging;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The push notification job: the server's general settings name a notification hub; the login tries to register
    /// with it (the hub cannot be reached: the registration's error shows); a message the host's Firebase stand-in
    /// delivers shows as a notification, and tapping it opens the card it names.
    /// </summary>
    public class PushNotificationJobTests : IDisposable
    {
        private const string HUB = "AldeLinHub";
        private const string SIGNATURE = "Endpoint=sb://aldelin-hub.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=c3RhbmQtaW4=";

        private readonly ErpServerFixture _Server;

        public PushNotificationJobTests()
        {
            _Server = new ErpServerFixture();
            NameTheHub(_Server);
            ActivityHost.Launch<MainActivity>();
        }

        /// <summary>The server's general settings name the hub and the user's categories.</summary>
        internal static void NameTheHub(ErpServerFixture server)
        {
            server.Stop();
            string config = Path.Combine(server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            var setting = doc.Descendants().First(e => e.Name.LocalName == "GeneralSetting");
            XNamespace ns = setting.Name.Namespace;
            setting.SetElementValue(ns + "PushNotificationHubName", HUB);
            setting.SetElementValue(ns + "PushNotificationAccessSignature", SIGNATURE);
            setting.SetElementValue(ns + "PushNotificationCategories", "Sales");
            doc.Save(config);
            server.Start();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        internal static void Deliver(string message, string fieldControl)
        {
            var info = new XElement("Notification", new XElement("Message", message), new XElement("HubName", HUB),
                new XElement("HubAccessSignature", SIGNATURE), new XElement("Category", "Sales"), new XElement("FieldControl", fieldControl));
            string pushData = Convert.ToBase64String(Encoding.UTF8.GetBytes(info.ToString()));
            FirebaseMessagingService.Deliver<PushNotification.FirebaseNotificationService>(
                new RemoteMessage(new Dictionary<string, string> { ["message"] = message, ["pushData"] = pushData }));
        }

        /// <summary>The registration with the hub fails: the hub cannot be reached from this machine.</summary>
        internal static void AnswerTheHubsError()
        {
            Assert.True(Screen.WaitForText("Failed to register push notification in LoginConfiguration(s): ACME push"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
        }

        internal static void LogIn()
        {
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            AnswerTheHubsError();
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.AnswerThePinOffer();
            LoginJobTests.WaitForTheStartUp();
        }

        [Fact]
        public void ANotificationTappedOpensTheCardItNames()
        {
            LoginJobTests.AddConfiguration("ACME push", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            LogIn();

            Deliver("Trey Research has a new order", "cao:CustomerCard:No:C00020");
            Assert.True(Screen.WaitForText("notification: Trey Research has a new order"), Screen.Dump());
            // the code takes the tap only while no work, box or menu is open (its toast says so otherwise): the user waits
            Assert.True(Screen.WaitFor(() => PushNotification.PushNotificationHelper.IsPushNotificationExecutable), Screen.Dump());
            Screen.Tap("Trey Research has a new order");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump() + string.Join(" / ", Toast.Shown));
            Assert.Contains("row: City | Chicago", Screen.Dump());
        }

        /// <summary>A message whose data lists its push data before its text (Firebase keeps no order) shows the same.</summary>
        [Fact]
        public void AMessageWithItsDataInAnotherOrderOpensTheCardItNames()
        {
            LoginJobTests.AddConfiguration("ACME push order", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            LogIn();

            var info = new XElement("Notification", new XElement("Message", "Trey Research paid"), new XElement("HubName", HUB),
                new XElement("HubAccessSignature", SIGNATURE), new XElement("Category", "Sales"), new XElement("FieldControl", "cao:CustomerCard:No:C00020"));
            string pushData = Convert.ToBase64String(Encoding.UTF8.GetBytes(info.ToString()));
            FirebaseMessagingService.Deliver<PushNotification.FirebaseNotificationService>(
                new RemoteMessage(new Dictionary<string, string> { ["pushData"] = pushData, ["message"] = "Trey Research paid" }));
            Assert.True(Screen.WaitForText("notification: Trey Research paid"), Screen.Dump());
            Assert.True(Screen.WaitFor(() => PushNotification.PushNotificationHelper.IsPushNotificationExecutable), Screen.Dump());
            Screen.Tap("Trey Research paid");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump() + string.Join(" / ", Toast.Shown));
        }
    }

    /// <summary>
    /// A notification tapped while no one is logged in: the one configuration registered with its hub logs in and opens
    /// the card it names (a device of its own: a second configuration registered with the same hub would make it ambiguous).
    /// </summary>
    public class PushNotificationLoggedOutJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public PushNotificationLoggedOutJobTests()
        {
            _Server = new ErpServerFixture();
            PushNotificationJobTests.NameTheHub(_Server);
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        [Fact]
        public void ANotificationTappedWhileLoggedOutLogsInAndOpensItsCard()
        {
            LoginJobTests.AddConfiguration("ACME push logged out", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            PushNotificationJobTests.LogIn();
            LoginJobTests.LogOut();

            // the configuration registered with the hub logs in by itself and opens the card the notification names
            PushNotificationJobTests.Deliver("Trey Research called", "cao:CustomerCard:No:C00020");
            Assert.True(Screen.WaitForText("notification: Trey Research called"), Screen.Dump());
            Screen.Tap("Trey Research called");
            // the offline data downloaded at the first login is kept
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            PushNotificationJobTests.AnswerTheHubsError();
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            Assert.Contains("row: City | Chicago", Screen.Dump());
        }
    }
}
