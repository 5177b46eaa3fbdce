using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Content;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The barcode job: the broadcast scanner the login starts reads a code (the host's scan, as the example's
    /// "scan" line sends it) into the page in front: a list finds the record it names, a card fills its barcode field.
    /// </summary>
    public class BarcodeJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public BarcodeJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The device scanner's broadcast, as the example's "scan" line sends it.</summary>
        private static void Scan(string code)
        {
            Application.Context.SendBroadcast(new Intent(Constants.SETTING_BARCODE_DEVICE_SPEC_ACTION_DEFAULT).PutExtra(Constants.SETTING_BARCODE_DEVICE_SPEC_DATAID_DEFAULT, code));
        }

        private void OpenItemScanList(string name)
        {
            LoginJobTests.LogInToTheHomeMenu(name, _Server.Port);
            Screen.Tap("Inventory");
            Assert.True(Screen.WaitForText("Item Scan"), Screen.Dump());
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());
        }

        /// <summary>
        /// A scan on the list finds the item whose reference it is (the related reference list is looked up by the code)
        /// and opens its card;
        /// a scan on the card fills the card's barcode field and saves it to the server.
        /// </summary>
        [Fact]
        public void AScanOnTheListOpensTheItemAndAScanOnTheCardFillsItsGtin()
        {
            OpenItemScanList("ACME scan");

            Scan("5012345678900");
            Assert.True(Screen.WaitForText("row: No. | 1906-S"), Screen.Dump());
            Assert.Contains("row: Description | Athens Mobile Pedestal", Screen.Dump());

            Scan("5901234123457");
            Assert.True(Screen.WaitForText("row: GTIN | 5901234123457"), Screen.Dump());
            Assert.True(Screen.WaitFor(() => Gtin("1906-S") == "5901234123457"), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }

        private static string Gtin(string item)
        {
            return (string)XDocument.Load(Path.Combine(DataFolder, "tables", "Item.xml")).Root.Elements("Record").Single(r => (string)r.Element("No") == item).Element("GTIN");
        }

        [Fact]
        public void AnUnknownCodeOnTheListShowsItsMessage()
        {
            OpenItemScanList("ACME scan unknown");

            Scan("9999999999999");
            Assert.True(Screen.WaitForText(Strings.ERROR_RELATED_BARCODE_NOT_FOUND), Screen.Dump());
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.Contains("row: 1900-S Paris Guest Chair, black", Screen.Dump());
        }

        /// <summary>A picture of the code as an EAN-13 bar code, in a PNG file.</summary>
        internal static string BarcodeImage(string code)
        {
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.EAN_13, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 200, Margin = 20 } }.Write(code);
            string file = Path.Combine(Path.GetTempPath(), "aldelin-barcode-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888)))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(file, data.ToArray());
            }
            return file;
        }

        internal static void OpenSettings()
        {
            Screen.Tap("MainMenu");
            Screen.Tap(Strings.MENU_APP_SETTINGS);
            Assert.True(Screen.WaitForText("label: " + Strings.SETTINGS_BARCODE_SCANNER_MODE), Screen.Dump());
        }

        /// <summary>The ERP stand-in's data folder, beside the device's storage in the fixture's folder.</summary>
        private static string DataFolder => Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("ALDELIN_ANDROID_ROOT")), "data");
    }

    /// <summary>
    /// The scanner settings (their own device: the scanner chosen holds on the device).
    /// </summary>
    public class BarcodeSettingsJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public BarcodeSettingsJobTests()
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
        /// The scanner settings and the camera: the app settings of the home's main menu choose the camera as the
        /// scanner (the focus behaviours, which a camera does not use, are hidden); the list's barcode button then takes
        /// a picture, whose code finds the item; the choice holds after the next login.
        /// </summary>
        [Fact]
        public void TheCameraChosenInTheSettingsScansAndHoldsAfterTheNextLogin()
        {
            Environment.SetEnvironmentVariable("ZXING_CAMERA_IMAGE", BarcodeJobTests.BarcodeImage("4006381333931"));
            LoginJobTests.LogInToTheHomeMenu("ACME camera", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch " + Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC + ": on", Screen.Dump());
            Screen.Tap("Camera");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsCameraMode), Screen.Dump());

            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());
            // the barcode button on the list's toolbar (named after the field it scans into) opens the camera; its
            // picture shows the reference of 1900-S; a camera's code may be for any barcode field: the user picks one
            Screen.Tap("No.");
            Assert.True(Screen.WaitForText("popup ModalMenuView"), Screen.Dump());
            Assert.Contains("row: GTIN", Screen.Dump());
            Screen.Tap("No.");
            Assert.True(Screen.WaitForText("row: No. | 1900-S"), Screen.Dump());
            Assert.Empty(Screen.Popups);

            // the app closes and starts again: the login keeps the camera
            LoginJobTests.CloseApp();
            ActivityHost.Launch<MainActivity>();
            Screen.WaitFor(() => false, 500);
            Screen.Tap(Strings.LOGIN_BUTTON);
            // the offline data is there from the first login: it is not refreshed
            Assert.True(Screen.WaitForText(Strings.NO_BUTTON_TEXT), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => ActivityHost.Current is And.Native.Pages.PagesView && Screen.Dump().Contains("row: Sales") && Barcode.BarcodeManager.IsCameraMode), Screen.Dump());
            BarcodeJobTests.OpenSettings();
            Assert.Contains("switch Camera: on", Screen.Dump());
        }
    }

    /// <summary>
    /// The other readers, each chosen in the settings of a device of its own.
    /// </summary>
    public class BarcodeReaderJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public BarcodeReaderJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>A SocketMobile scanner (the lines of its file are its scans) chosen in the settings reads into the list.</summary>
        [Fact]
        public void ASocketMobileScanOnTheListOpensTheItem()
        {
            string scanner = Path.Combine(Path.GetTempPath(), "aldelin-socketmobile-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(scanner, "");
            Environment.SetEnvironmentVariable("SOCKETMOBILE_SCANNER_FILE", scanner);
            LoginJobTests.LogInToTheHomeMenu("ACME SocketMobile", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap("SocketMobile");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            // the settings close the pages after the home menu under the pages' progress
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && !Screen.Dump().Contains("label: " + Strings.PLEASE_WAIT)), Screen.Dump());
            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());

            File.AppendAllText(scanner, "5012345678900\n");
            Assert.True(Screen.WaitForText("row: No. | 1906-S"), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }
    
        /// <summary>NFC switched on in the settings: a tag with an NDEF text record, in the field, reads into the list.</summary>
        [Fact]
        public void AnNfcTagOnTheListOpensTheItem()
        {
            string tag = Path.Combine(Path.GetTempPath(), "aldelin-nfc-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(tag, NdefText("5012345678900"));
            Environment.SetEnvironmentVariable("NFC_TAG_FILE", tag);
            LoginJobTests.LogInToTheHomeMenu("ACME NFC", _Server.Port);
            BarcodeJobTests.OpenSettings();
            Screen.Tap(Strings.SETTINGS_BARCODE_SCANNER_MODE_NFC);
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0 && Barcode.BarcodeManager.IsNFCEnabled), Screen.Dump());
            Screen.Tap("Inventory");
            Screen.Tap("Item Scan");
            Assert.True(Screen.WaitForText("row: 1900-S Paris Guest Chair, black"), Screen.Dump());

            ActivityHost.NfcTagInField();
            Assert.True(Screen.WaitForText("row: No. | 1906-S"), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }

        /// <summary>An NDEF message of one short Text record (UTF-8, language "en").</summary>
        private static byte[] NdefText(string text)
        {
            byte[] payload = new byte[] { 2, (byte)'e', (byte)'n' }.Concat(System.Text.Encoding.UTF8.GetBytes(text)).ToArray();
            return new byte[] { 0xD1, 1, (byte)payload.Length, (byte)'T' }.Concat(payload).ToArray();
        }
    }
}
