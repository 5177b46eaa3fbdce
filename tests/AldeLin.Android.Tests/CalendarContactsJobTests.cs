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
    /// The contacts job: a card with a contact name and a phone number exports its contact to the device's contacts, and
    /// a device contact picked under Import fills another card's fields, which the ERP stand-in saves.
    /// </summary>
    public class CalendarContactsJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CalendarContactsJobTests()
        {
            _Server = new ErpServerFixture();
            // in this test's data the customer card's Contact is the contact's name, and a phone number field joins it
            _Server.Stop();
            AldeLin.Tests.Shared.ContactData.Prepare(_Server.DataFolder);
            _Server.Start();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        private void ImportExport(string item)
        {
            Screen.Tap(Strings.MENU_IMPORT_EXPORT);
            Assert.True(Screen.WaitForText("row: " + item), Screen.Dump());
            Screen.Tap(item);
        }

        [Fact]
        public void ACardsContactIsExportedToTheDevicesContacts()
        {
            PagesJobTests.OpenCustomers("ACME contact export", _Server.Port);
            Screen.Tap("C00050 Relecloud");
            Assert.True(Screen.WaitForText("row: Phone No. | +14255550100"), Screen.Dump());
            ImportExport(Strings.MENU_EXPORT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Contacts().Contains("Eva Cruz | +14255550100 | ")), string.Join("\n", ActivityHost.Contacts()) + Screen.Dump());
        }

        [Fact]
        public void ADeviceContactIsImportedIntoACardAndSaved()
        {
            ActivityHost.AddContact("Mary Hall", "+13035550199", 3, "mary@alpineskihouse.com");
            PagesJobTests.OpenCustomers("ACME contact import", _Server.Port);
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("row: No. | C00040"), Screen.Dump());
            ImportExport(Strings.MENU_IMPORT);
            ActivityHost.PickContact("Mary Hall");
            Assert.True(Screen.WaitForText("row: Contact | Mary Hall"), Screen.Dump());
            Assert.True(Screen.WaitForText("row: Phone No. | +13035550199"), Screen.Dump());
            // the card saves the imported values
            Func<XElement> alpine = () => XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "Customer.xml")).Root.Elements().First(r => (string)r.Element("No") == "C00040");
            Assert.True(Screen.WaitFor(() => (string)alpine().Element("Contact") == "Mary Hall"), alpine().ToString());
            Assert.Equal("+13035550199", (string)alpine().Element("Phone_No"));
        }
    }
}
