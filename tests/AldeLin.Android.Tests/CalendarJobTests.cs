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
    /// The calendar job: with the calendar integration switched on in the app settings, a customer card with its visit's
    /// start and end makes an entry in the device's calendar at the login; tapping the entry opens the card; the settings'
    /// Reset calendar (or the switch turned off) removes it.
    /// </summary>
    public class CalendarJobTests : IDisposable
    {
        // the visit's start (its end is edited by a test)
        private const string Entry = "C00020 Trey Research | 2027-01-18 09:00 - ";

        private readonly ErpServerFixture _Server;

        public CalendarJobTests()
        {
            _Server = new ErpServerFixture();
            // in this test's data the customer card has a visit's start
            // and end (the mobile types CalendarStart and CalendarEnd), which C00020 fills
            string fields = Path.Combine(_Server.DataFolder, "tables", "AldeLinField.xml");
            _Server.Stop();
            var fieldDoc = XDocument.Load(fields);
            var last = fieldDoc.Root.Elements().First(r => (string)r.Element("PageName") == "CustomerCard" && (string)r.Element("FieldName") == "Last_Visit_Date_Time");
            foreach (var (name, title, type, number) in new[] { ("Visit_Start", "Visit Start", "CalendarStart", "50020"), ("Visit_End", "Visit End", "CalendarEnd", "50021") })
            {
                var field = new XElement(last);
                field.SetElementValue("FieldName", name);
                field.SetElementValue("LocalizedFieldName", title);
                field.SetElementValue("MobileType", type);
                field.SetElementValue("Field_No", number);
                fieldDoc.Root.Add(field);
            }
            fieldDoc.Save(fields);
            string customers = Path.Combine(_Server.DataFolder, "tables", "Customer.xml");
            var customerDoc = XDocument.Load(customers);
            customerDoc.Root.Elements().First(r => (string)r.Element("No") == "C00020")
                .Add(new XElement("Visit_Start", "2027-01-18T09:00:00Z"), new XElement("Visit_End", "2027-01-18T10:30:00Z"));
            customerDoc.Save(customers);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The device's calendar entry of C00020's card, if any.</summary>
        private static string EntryShown() => ActivityHost.CalendarEvents().FirstOrDefault(e => e.StartsWith(Entry));

        /// <summary>
        /// The calendar integration is switched on in the app settings; the next login makes the card's entry.
        /// </summary>
        private void LogInWithTheCalendar(string configuration)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch Calendar integration: off", Screen.Dump());
            Screen.Tap("Calendar integration");
            SettingsJobTests.Ok();
            Assert.Null(EntryShown());
            LoginJobTests.LogOut();
            Screen.Tap(Strings.LOGIN_BUTTON);
            // the calendar follows the server's data when the login reads it (its offline data refreshed)
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales")), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();
            Assert.True(Screen.WaitFor(() => EntryShown() != null), string.Join("\n", ActivityHost.CalendarEvents()));
            // an entry's link opens its card once no dialog, menu or background work is in the way (else a toast
            // says it cannot be done now), as for a push notification
            Assert.True(Screen.WaitFor(() => PushNotification.PushNotificationHelper.IsPushNotificationExecutable), Screen.Dump());
        }

        /// <summary>The card closed (after a user's pause: the last steps of its opening or update run on the UI thread,
        /// and closing meanwhile is refused with "An update is in progress."), the app settings open.</summary>
        private static void CloseTheCardToTheSettings()
        {
            Screen.WaitFor(() => false, 1000);
            Screen.Press(global::Android.Views.Keycode.Back);
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("row: Name | Trey Research")), Screen.Dump());
            BarcodeJobTests.OpenSettings();
        }

        /// <summary>The settings' Reset calendar removes the entry.</summary>
        private static void ResetTheCalendar()
        {
            Screen.Tap("Reset calendar");
            Assert.True(Screen.WaitFor(() => EntryShown() == null), string.Join("\n", ActivityHost.CalendarEvents()));
            SettingsJobTests.Ok();
        }

        /// <summary>
        /// The card's entry shows its first line, start and end; tapped, it opens the card; the reset removes it from the
        /// device's calendar and the app's records.
        /// </summary>
        [Fact]
        public void ACardsEntryOpensTheCardAndTheResetRemovesIt()
        {
            LogInWithTheCalendar("ACME calendar");
            // one entry, of the one card with both its start and its end, with the link to the app
            Assert.Single(ActivityHost.CalendarEvents(), e => e.Contains("aldelin://"));
            Assert.Contains(" | aldelin://", EntryShown());

            ActivityHost.OpenCalendarEvent("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            Assert.Contains("row: City | Chicago", Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            CloseTheCardToTheSettings();
            ResetTheCalendar();
            using (var appDb = Utils.MNPlatform.Inst.CreateAppDBManager())
                Assert.Empty(appDb.GetCalendarRelationsForConfig("ACME calendar"));
        }

        /// <summary>
        /// Logged out, the entry tapped logs its configuration in and opens the card; the switch turned off removes it.
        /// </summary>
        [Fact]
        public void AnEntryTappedWhileLoggedOutLogsInAndOpensItsCard()
        {
            LogInWithTheCalendar("ACME calendar logged out");
            LoginJobTests.LogOut();

            ActivityHost.OpenCalendarEvent("C00020 Trey Research");
            Assert.True(Screen.WaitForText(Strings.OFFLINE_DOWNLOAD_DATA_REFRESH), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Name | Trey Research"), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            CloseTheCardToTheSettings();
            Screen.Tap("Calendar integration");
            SettingsJobTests.Ok();
            Assert.True(Screen.WaitFor(() => EntryShown() == null), string.Join("\n", ActivityHost.CalendarEvents()));
        }

        /// <summary>
        /// The visit's end edited on the card (opened from its entry) is saved, and the entry follows it.
        /// </summary>
        [Fact]
        public void AnEditedCardsEntryFollowsIt()
        {
            LogInWithTheCalendar("ACME calendar edit");
            ActivityHost.OpenCalendarEvent("C00020 Trey Research");
            Assert.True(Screen.WaitForText("row: Visit End | "), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            CardJobTests.OpenEditor("Visit End");
            Screen.Tap("18");
            Screen.Type("time", "11:45");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: Visit End | 01/18/2027 11:45"), Screen.Dump());
            Assert.True(Screen.WaitFor(() => EntryShown()?.StartsWith(Entry + "2027-01-18 11:45 | ") == true), string.Join("\n", ActivityHost.CalendarEvents()));
            var customer = XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Customer.xml")).Root.Elements().First(r => (string)r.Element("No") == "C00020");
            Assert.Equal("2027-01-18T11:45:00.000Z", (string)customer.Element("Visit_End"));

            CloseTheCardToTheSettings();
            ResetTheCalendar();
        }
    }
}
