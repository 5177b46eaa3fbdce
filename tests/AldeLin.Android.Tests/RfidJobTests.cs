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
    /// The RFID jobs: the app settings turn RFID on and choose its reader; the RFID page of the ERP stand-in's
    /// configuration (Item Tags) starts an inventory on that reader, lists the tags read GS1-translated with their
    /// statuses and sends them to the stand-in.
    /// </summary>
    public class RfidJobTests : IDisposable
    {
        // SGTIN-96 tags: two of item 0614141.812345 (serials 6789, 6790), one of item 0614141.812346
        private const string Tag6789 = "3034257BF7194E4000001A85";
        private const string Tag6790 = "3034257BF7194E4000001A86";
        private const string OtherItemTag = "3034257BF7194E8000000001";

        private readonly ErpServerFixture _Server;

        public RfidJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The app settings: RFID on, the RFID configuration open (the readers the platform offers).</summary>
        internal static void OpenRfidConfiguration()
        {
            BarcodeJobTests.OpenSettings();
            Screen.Tap("RFID");
            Screen.Tap(Strings.RFID_CONFIGURATION_TITLE);
            Assert.True(Screen.WaitForText("radio Zebra"), Screen.Dump());
        }

        /// <summary>The RFID configuration and the settings closed with their OK: the reader chosen starts.</summary>
        internal static void CloseSettings()
        {
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsRFIDReaderEnabled), Screen.Dump());
        }

        private static void OpenItemTags()
        {
            // the home's Inventory group, unless it is still open from before
            if (!Screen.Dump().Contains("Item Tags"))
                Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("Item Tags"), Screen.Dump());
            Screen.Tap("Item Tags");
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains("label: Item Tags") && !Screen.Dump().Contains("label: " + Strings.PLEASE_WAIT)), Screen.Dump());
        }

        private XElement[] ItemTags()
        {
            return XDocument.Load(Path.Combine(_Server.DataFolder, "tables", "ItemTag.xml")).Root.Elements("Record").ToArray();
        }

        /// <summary>
        /// The emulated reader: its tags are set up in its configuration, and its group is "read" from the app's main
        /// menu on the RFID page; the page, opened afresh (its earlier rows deleted), lists the new tags by their GTIN
        /// (the RFID field's part of the GS1 text), and the stand-in gets them with their GS1 text, EPC and status.
        /// </summary>
        [Fact]
        public void AnEmulatedInventoryListsTheNewTagsAndSendsThem()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME rfid emulation", _Server.Port);
            OpenRfidConfiguration();
            Screen.Tap(Strings.RFID_CONFIGURATION_TITLE);
            Screen.Tap("...");
            foreach (var tag in new[] { Tag6789, OtherItemTag })
            {
                Assert.True(Screen.WaitForText("button: Add"), Screen.Dump());
                Screen.Tap("Add");
                Assert.True(Screen.WaitForText("entry " + Strings.RFID_TEST_READ_TAG_CONTENT), Screen.Dump());
                Screen.Type(Strings.RFID_TEST_READ_TAG_CONTENT, tag);
                Screen.Tap(Strings.OK_BUTTON_TEXT);
                Assert.True(Screen.WaitForText("row: " + tag), Screen.Dump());
            }
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            CloseSettings();

            OpenItemTags();
            Assert.Empty(ItemTags());
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.RFID_CONFIGURATION_TITLE);
            Screen.Tap("Group 1");
            // the group's first item reads all its tags
            Assert.True(Screen.WaitForText("row: " + OtherItemTag), Screen.Dump());
            Screen.Tap("Group 1");

            Assert.True(Screen.WaitForText("row: 1 80614141123458 | " + Strings.RFID_NEW), Screen.Dump());
            Assert.Contains("row: 2 80614141123465 | " + Strings.RFID_NEW, Screen.Dump());
            Assert.Empty(Screen.Popups);
            Assert.True(Screen.WaitFor(() => ItemTags().Length == 2), Screen.Dump());
            var sent = ItemTags().Single(r => (string)r.Element("EPC") == Tag6789);
            Assert.Equal("0180614141123458216789", (string)sent.Element("GS1"));
            Assert.Equal("80614141123458", (string)sent.Element("GTIN"));
            Assert.Equal("New", (string)sent.Element("Status"));
        }

        /// <summary>
        /// The handheld reader's trigger, as the example's "trigger" line pulls it: pressed until the inventory has
        /// read the tags in the field, then released.
        /// </summary>
        internal static void PullTrigger(int tagsInTheField)
        {
            // the Zebra device is there when its file is set
            var zebra = new Com.Zebra.Rfid.Api3.Readers(Application.Context, Com.Zebra.Rfid.Api3.ENUM_TRANSPORT.ServiceSerial).AvailableRFIDReaderList.FirstOrDefault()?.RFIDReader;
            zebra?.PressTrigger();
            TechnologySolutions.Rfid.AsciiProtocol.Platforms.StandInTransport.PressTrigger();
            Assert.True(Screen.WaitForText(Strings.RFID_PROGRESS_TOTAL_READ + ": " + tagsInTheField), Screen.Dump());
            zebra?.ReleaseTrigger();
            TechnologySolutions.Rfid.AsciiProtocol.Platforms.StandInTransport.ReleaseTrigger();
        }

        /// <summary>
        /// The Zebra reader chosen in the settings reads the tags of its file on the trigger; then the TSL reader,
        /// its Bluetooth device picked in its configuration, replaces it: the next inventory on the page (opened
        /// afresh) reads the TSL device's tags only.
        /// </summary>
        [Fact]
        public void SwitchingTheReaderChangesWhichReaderAnswers()
        {
            var file = Path.Combine(Path.GetTempPath(), "aldelin-zebra-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, new[] { Tag6789 + " -45", OtherItemTag + " -60" });
            Environment.SetEnvironmentVariable("ZEBRA_RFID_TAGS", file);
            Environment.SetEnvironmentVariable("ALDELIN_TSL_TAGS", Tag6790 + ":-50");
            LoginJobTests.LogInToTheHomeMenu("ACME rfid readers", _Server.Port);
            OpenRfidConfiguration();
            Screen.Tap("Zebra");
            CloseSettings();

            OpenItemTags();
            PullTrigger(2);
            Assert.True(Screen.WaitForText("row: 2 80614141123465 | " + Strings.RFID_NEW), Screen.Dump());
            Assert.True(Screen.WaitFor(() => ItemTags().Length == 2), Screen.Dump());
            Assert.Equal("-60", (string)ItemTags().Single(r => (string)r.Element("EPC") == OtherItemTag).Element("RSSI"));

            // the settings, from the page's app menu: the TSL reader (here "Datalogic") and its device
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.MENU_APP_SETTINGS);
            Screen.Tap(Strings.RFID_CONFIGURATION_TITLE);
            Assert.True(Screen.WaitForText("radio Zebra: on"), Screen.Dump());
            Screen.Tap("Datalogic");
            Screen.Tap("...");
            Assert.True(Screen.WaitForText("picker " + Strings.RFID_TEST_DEVICE_NAME + ": [] (TSL-STANDIN)"), Screen.Dump());
            Screen.Type(Strings.RFID_TEST_DEVICE_NAME, "TSL-STANDIN");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            CloseSettings();
            Assert.True(Screen.WaitFor(() => Barcode.BarcodeManager.IsRFIDReaderEnabled
                && ((RFID.IBarcodeReaderHandlerRFID)Barcode.BarcodeManager.RFIDReaderHandler).RFIDType == RFID.RFIDReaderType.TSL, 10000), Screen.Dump());

            OpenItemTags();
            PullTrigger(1);
            Assert.True(Screen.WaitForText("row: 1 80614141123458 | " + Strings.RFID_NEW), Screen.Dump());
            Assert.True(Screen.WaitFor(() => ItemTags().Length == 1), Screen.Dump());
            Assert.Equal(Tag6790, (string)ItemTags().Single().Element("EPC"));
            Assert.Empty(Screen.Popups);
        }

        /// <summary>
        /// The RFID test of the configuration: the reader chosen (Zebra) starts and the test screen shows its name;
        /// the trigger reads the tags in the field and the screen shows the nearest one's GS1 text.
        /// </summary>
        [Fact]
        public void TheRfidTestShowsTheNearestTagRead()
        {
            var file = Path.Combine(Path.GetTempPath(), "aldelin-zebra-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, new[] { Tag6789 + " -65", OtherItemTag + " -35" });
            Environment.SetEnvironmentVariable("ZEBRA_RFID_TAGS", file);
            LoginJobTests.LogInToTheHomeMenu("ACME rfid test", _Server.Port);
            OpenRfidConfiguration();
            Screen.Tap("Zebra");
            Screen.Tap(Strings.RFID_TEST_TITLE);
            Assert.True(Screen.WaitForText("title: " + Strings.RFID_TEST_TITLE), Screen.Dump());
            // the stand-in device is named after its file
            Assert.Contains("label: " + Path.GetFileNameWithoutExtension(file), Screen.Dump());
            var zebra = new Com.Zebra.Rfid.Api3.Readers(Application.Context, Com.Zebra.Rfid.Api3.ENUM_TRANSPORT.ServiceSerial).AvailableRFIDReaderList[0].RFIDReader;
            zebra.PressTrigger();
            Screen.WaitFor(() => false, 1000);
            zebra.ReleaseTrigger();
            Assert.True(Screen.WaitForText("label: 0180614141123465211"), Screen.Dump());
        }

        /// <summary>
        /// The device's own reader (device specific), which broadcasts the tags it read, as the example's "rfid" line
        /// sends them: the page lists them.
        /// </summary>
        [Fact]
        public void TheDeviceSpecificReaderDeliversTheTagsItBroadcasts()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME rfid device", _Server.Port);
            OpenRfidConfiguration();
            Screen.Tap("Device specific scanner mode");
            CloseSettings();
            OpenItemTags();
            Application.Context.SendBroadcast(new global::Android.Content.Intent(RFID.BarcodeReaderHandlerRFIDDeviceSpecific.SETTING_RFID_DEVICE_SPEC_ACTION)
                .PutExtra(RFID.BarcodeReaderHandlerRFIDDeviceSpecific.SETTING_RFID_DEVICE_SPEC_DATAID, Tag6789 + "#1#-40," + OtherItemTag + "#1#-55"));
            Assert.True(Screen.WaitForText("row: 2 80614141123465 | " + Strings.RFID_NEW), Screen.Dump());
            Assert.Contains("row: 1 80614141123458 | " + Strings.RFID_NEW, Screen.Dump());
            Assert.True(Screen.WaitFor(() => ItemTags().Length == 2), Screen.Dump());
        }
    }

    /// <summary>
    /// The RFID page action of a card (its own ERP data: the count's expected tags): a tag count's card starts the
    /// inventory of the tags it expects.
    /// </summary>
    public class RfidCountJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public RfidCountJobTests()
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
        /// The TSL reader chosen in the settings; the count's card action Count tags opens its RFID list (the count's
        /// function resets it on the stand-in): the expected tags show as expected; the trigger reads one of them and an
        /// unknown tag: the list shows the one found, the others expected, the unknown one new, and the stand-in holds
        /// the same (the found tag's signal, the new tag added to the count with its GS1 text).
        /// </summary>
        [Fact]
        public void ACountsInventoryFindsItsExpectedTagsAndAddsTheUnknownOnes()
        {
            Environment.SetEnvironmentVariable("ALDELIN_TSL_TAGS", "3034257BF7194E4000001A85:-40,3034257BF7194E8000000001:-55");
            LoginJobTests.LogInToTheHomeMenu("ACME rfid count", _Server.Port);
            RfidJobTests.OpenRfidConfiguration();
            Screen.Tap("Datalogic");
            Screen.Tap("...");
            Assert.True(Screen.WaitForText("picker " + Strings.RFID_TEST_DEVICE_NAME), Screen.Dump());
            Screen.Type(Strings.RFID_TEST_DEVICE_NAME, "TSL-STANDIN");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            RfidJobTests.CloseSettings();

            Screen.Tap("Inventory");
            Screen.Tap("Tag Counts");
            Assert.True(Screen.WaitForText("row: SHELF-A Shelf A"), Screen.Dump());
            Screen.Tap("SHELF-A Shelf A");
            Assert.True(Screen.WaitForText("button: Count tags"), Screen.Dump());
            Screen.Tap("Count tags");
            Assert.True(Screen.WaitForText("row: T0003 80614141123458 | " + Strings.RFID_EXPECTED), Screen.Dump());
            Assert.Contains(" ResetTagCount -> 200", string.Join("\n", _Server.Requests));

            RfidJobTests.PullTrigger(2);
            Assert.True(Screen.WaitForText("row: T0004 80614141123465 | " + Strings.RFID_NEW), Screen.Dump());
            Assert.Contains("row: T0001 80614141123458 | " + Strings.RFID_PROGRESS_FOUND, Screen.Dump());
            Assert.Contains("row: T0002 80614141123458 | " + Strings.RFID_EXPECTED, Screen.Dump());
            Assert.Empty(Screen.Popups);

            var table = Path.Combine(_Server.DataFolder, "tables", "ItemTag.xml");
            Assert.True(Screen.WaitFor(() => XDocument.Load(table).Root.Elements("Record").Count() == 4), Screen.Dump());
            var tags = XDocument.Load(table).Root.Elements("Record").ToDictionary(r => (string)r.Element("No"));
            Assert.Equal("Found", (string)tags["T0001"].Element("Status"));
            Assert.Equal("-40", (string)tags["T0001"].Element("RSSI"));
            Assert.Equal("Expected", (string)tags["T0002"].Element("Status"));
            Assert.Equal("New", (string)tags["T0004"].Element("Status"));
            Assert.Equal("SHELF-A", (string)tags["T0004"].Element("Count_No"));
            Assert.Equal("3034257BF7194E8000000001", (string)tags["T0004"].Element("EPC"));
            Assert.Equal("0180614141123465211", (string)tags["T0004"].Element("GS1"));
        }
    }
}
