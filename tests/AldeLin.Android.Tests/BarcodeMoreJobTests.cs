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
    /// The keyboard-wedge scanner (HID): its configuration learns the prefix, the postfix and the translations of the
    /// characters the scanner types from the test barcodes scanned into it; the scanner test shows what a scan reads;
    /// a scan on a list opens the item it names. The scanner types its keys on the host's screen (the example's "keys").
    /// </summary>
    public class BarcodeMoreJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public BarcodeMoreJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>A scan of the wedge scanner: its prefix "$", the code, its postfix Enter.</summary>
        private static void Scan(string code)
        {
            Screen.TypeKeys("$" + code + "\n");
        }

        /// <summary>The login, the settings' HID scanner and its Configure..., which asks for the numbers barcode.</summary>
        private void OpenTheHidConfiguration(string name)
        {
            LoginJobTests.LogInToTheHomeMenu(name, _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.SETTINGS_BARCODE_SCANNER_MODE_HID);
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIGURE);
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS), Screen.Dump());
        }

        /// <summary>
        /// The scanner types with a German keyboard layout (y and z swapped). The configuration learns its prefix and
        /// postfix from the numbers barcode and the swap from the letters; the scanner test shows a scan of "xzy" as
        /// "xyz"; on Item Scan a scan opens the item whose reference it is.
        /// </summary>
        [Fact]
        public void TheWedgeScannerConfiguredInTheSettingsReadsItsScansTranslated()
        {
            OpenTheHidConfiguration("ACME wedge");
            Scan(" 1234567890 ");
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIG_CONTINUE);
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE), Screen.Dump());
            // the postfix ends each next scan: the wizard goes on by itself
            Scan("abcdefghijklmnopqrstuvwxzy");
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE), Screen.Dump());
            Scan("ABCDEFGHIJKLMNOPQRSTUVWXZY");
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL), Screen.Dump());
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIG_SKIP);
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM), Screen.Dump());
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIG_SKIP);
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_FINISHED), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());

            Screen.Tap("Barcode test");
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 2), Screen.Dump());
            Scan("xzy");
            Assert.True(Screen.WaitForText("label: xyz"), Screen.Dump());
            Screen.Tap(Strings.CLOSE_BUTTON_TEXT);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsCharacterMode), Screen.Dump());
            // the settings start the pages anew under their progress
            LoginJobTests.WaitForTheStartUp();

            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());
            Scan("5012345678900");
            Assert.True(Screen.WaitForText("row: No. | 1906-S"), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }
        /// <summary>
        /// The barcode emulation: the barcodes added in its string-list editor (Configure... in the settings) are offered
        /// by the main menu; one chosen reads as a scan (its "(###n###)" groups as the characters they code) and
        /// opens the item on Item Scan.
        /// </summary>
        [Fact]
        public void AnEmulatedBarcodeChosenFromTheMenuOpensTheItem()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME barcode emulation", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.BARCODE_EMULATION_SETTING_TITLE);
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIGURE);
            Assert.True(Screen.WaitForText("title: " + Strings.BARCODE_EMULATION_LIST_TITLE), Screen.Dump());
            Screen.Tap("Add");
            Assert.True(Screen.WaitForText("entry " + Strings.BARCODE_EMULATION_ADD_BARCODE_LABEL), Screen.Dump());
            Screen.Type(Strings.BARCODE_EMULATION_ADD_BARCODE_LABEL, "(###53###)012345678900");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText("row: (###53###)012345678900"), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsEmulationMode), Screen.Dump());
            LoginJobTests.WaitForTheStartUp();

            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());
            Screen.Tap("AppMainMenu");
            Screen.Tap(Strings.BARCODE_EMULATION_MAIN_MENU_TITLE);
            Screen.Tap("(###53###)012345678900");
            Assert.True(Screen.WaitForText("row: No. | 1906-S"), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }
        /// <summary>
        /// The configuration refuses a numbers scan without a postfix (nothing would end a scan) with its message and asks
        /// for the numbers again.
        /// </summary>
        [Fact]
        public void AScanWithoutAPostfixIsRefusedByTheConfiguration()
        {
            OpenTheHidConfiguration("ACME wedge no postfix");
            Screen.TypeKeys("$ 1234567890 ");
            Screen.Tap(Strings.SETTINGS_BARCODE_CONFIG_CONTINUE);
            Assert.True(Screen.WaitForText("label: " + Strings.SETTINGS_BARCODE_CONFIG_NO_POSTFIX), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitForText(Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS), Screen.Dump());
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1), Screen.Dump());
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
        }

        /// <summary>
        /// A read-only text field that takes barcodes (in this test's data Item Scan's Description has the mobile type
        /// Barcode) opens its editor read-only: a camera scan there leaves the text, as a scan of the device does.
        /// </summary>
        [Fact]
        public void ACameraScanLeavesTheTextOfAReadOnlyEditor()
        {
            _Server.Stop();
            string fields = Path.Combine(_Server.DataFolder, "tables", "AldeLinField.xml");
            var doc = XDocument.Load(fields);
            doc.Root.Elements().First(r => (string)r.Element("PageName") == "ItemScanCard" && (string)r.Element("FieldName") == "Description").SetElementValue("MobileType", "Barcode");
            doc.Save(fields);
            _Server.Start();
            Environment.SetEnvironmentVariable("ZXING_CAMERA_IMAGE", BarcodeJobTests.BarcodeImage("4006381333931"));
            LoginJobTests.LogInToTheHomeMenu("ACME camera read-only", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap("Camera");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsCameraMode), Screen.Dump());

            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());
            Screen.Tap("1900-S Paris Guest Chair, black");
            Assert.True(Screen.WaitForText("row: No. | 1900-S"), Screen.Dump());
            CardJobTests.OpenEditor("Description");
            // the editor's camera button (an icon the host's screen does not name) runs its command
            var editor = (Card.ModifyControl.TextEditorController)Barcode.BarcodeManager.BarcodeListener;
            var view = (Card.ModifyControl.TextEditorViewModel)editor.TextEditorView;
            Assert.True(view.IsReadOnly && view.IsBarcode);
            ActivityHost.Post(() => view.BarcodeButtonCommand.Execute(null));
            ActivityHost.RunPending();
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 1 && !Barcode.BarcodeManager.CameraReaderInstance.InProgress), Screen.Dump());
            Assert.False(Screen.WaitForText("[4006381333931]", 3000), Screen.Dump());
            Assert.Contains("editor Description: [Paris Guest Chair, black]", Screen.Dump());
        }
    }
}
