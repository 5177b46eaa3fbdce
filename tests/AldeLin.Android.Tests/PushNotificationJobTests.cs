using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Firebase.Messaging;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The push notification job: the server's general settings name a notification hub; the login tries to register
    /// with it (the hub cannot be reached: the registration's error shows); a message the host's Firebase stand-in
    /// delivers shows as a notification, and tapping it opens the card it names.
    /// </summary>
    public class PushNotificationJobTests : IClassFixture<ErpServerFixture>, IDisposable
    {
        private const string HUB = "AldeLinHub";
        private const string SIGNATURE = "Endpoint=sb://aldelin-hub.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=c3RhbmQtaW4=";

        private readonly ErpServerFixture _Server;

        public PushNotificationJobTests(ErpServerFixture server)
        {
            _Server = server;
            // the server's general settings name the hub and the user's categories
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            var setting = doc.Descendants().First(e => e.Name.LocalName == "GeneralSetting");
            XNamespace ns = setting.Name.Namespace;
            setting.SetElementValue(ns + "PushNotificationHubName", HUB);
            setting.SetElementValue(ns + "PushNotificationAccessSignature", SIGNATURE);
            setting.SetElementValue(ns + "PushNotificationCategories", "Sales");
            doc.Save(config);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
        }

        private static void Deliver(string message, string fieldControl)
        {
            var info = new XElement("Notification", new XElement("Message", message), new XElement("HubName", HUB),
                new XElement("HubAccessSignature", SIGNATURE), new XElement("Category", "Sales"), new XElement("FieldControl", fieldControl));
            string pushData = Convert.ToBase64String(Encoding.UTF8.GetBytes(info.ToString()));
            FirebaseMessagingService.Deliver<PushNotification.FirebaseNotificationService>(
                new RemoteMessage(new Dictionary<string, string> { ["message"] = message, ["pushData"] = pushData }));
        }

        /// <summary>The registration with the hub fails: the hub cannot be reached from this machine.</summary>
        private static void AnswerTheHubsError()
        {
            Assert.True(Screen.WaitForText("Failed to register push notification in LoginConfiguration(s): ACME push"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
        }

        private static void LogIn()
        {
            Screen.Tap(Strings.LOGIN_BUTTON);
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.LICENSE_FAILED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            AnswerTheHubsError();
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("row: Sales")), Screen.Dump());
        }

        [Fact]
        public void ANotificationTappedOpensTheCardItNames()
        {
            LoginJobTests.AddConfiguration("ACME push", "127.0.0.1:" + _Server.Port, "Admin#2026");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            LogIn();

            Deliver("Trey Research has a new order", "cao:CustomerCard:No:C00020");
            Assert.True(Screen.WaitForText("notification: Trey Research has a new order"), Screen.Dump());
            Screen.Tap("Trey Research has a new order");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            Assert.Contains("row: City | Chicago", Screen.Dump());
        }
    }
}
