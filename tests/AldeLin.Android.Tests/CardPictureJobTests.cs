using System;
using System.IO;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using SkiaSharp;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The picture on the card: the customer visit card's Photo (a cacheable image field) shows the picture uploaded
    /// to it, which the ERP stand-in stores in its data folder, and shows none after delete.
    /// </summary>
    public class CardPictureJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public CardPictureJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The card's picture: its image button under the photo's title, showing a picture of its size.</summary>
        private const string ThePhoto = "button: Photo cacheableImageButton";

        /// <summary>The size of the picture the card shows as its photo, or null.</summary>
        private static string PictureShown()
        {
            var lines = Screen.Dump().Split('\n').Select(l => l.Trim()).ToList();
            int i = lines.IndexOf(ThePhoto);
            return i >= 0 && i + 1 < lines.Count && lines[i + 1].StartsWith("image: ") ? lines[i + 1] : null;
        }

        [Fact]
        public void TheUploadedPictureShowsOnTheCardAndIsGoneAfterDelete()
        {
            LoginJobTests.LogInToTheHomeMenu("ACME card picture", _Server.Port);
            Screen.Tap("Customer visits");
            Assert.True(Screen.WaitForText("C00040 Alpine Ski House"), Screen.Dump());
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("button: Photo"), Screen.Dump());
            Assert.DoesNotContain("image: ", Screen.Dump());
            var folder = Path.Combine(_Server.DataFolder, "blobs", "Customer", "C00040", "Photo");

            // a picture uploaded from a file: the stand-in holds it and the card shows it under the photo's title
            Screen.Tap("Photo");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_BLOB_UPLOAD), Screen.Dump());
            Screen.Tap(Strings.MENU_BLOB_UPLOAD);
            ActivityHost.PickFile(PictureJobTests.WriteImage(200, 150));
            Assert.True(Screen.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1), Screen.Dump());
            var stored = File.ReadAllBytes(Directory.GetFiles(folder).Single());
            using (var bitmap = SKBitmap.Decode(stored))
                Assert.Equal(new[] { 200, 150 }, new[] { bitmap.Width, bitmap.Height });
            Assert.True(Screen.WaitFor(() => PictureShown() == "image: 200x150"), Screen.Dump());

            // tapped, the picture opens in the device's viewer
            int viewed = ActivityHost.Viewed.Count;
            Screen.Tap("Photo cacheableImageButton");
            Assert.True(Screen.WaitFor(() => ActivityHost.Viewed.Count > viewed), Screen.Dump());
            Assert.Equal(stored, File.ReadAllBytes(PictureJobTests.FileOf(ActivityHost.Viewed.Last().Data)));

            // deleted: the stand-in's file is gone and so is the picture on the card
            // (the toolbar drops a tap within 700 ms of its last one, as a double tap: the taps come at a user's pace)
            System.Threading.Thread.Sleep(800);
            Screen.Tap("Photo");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_BLOB_DELETE), Screen.Dump());
            Screen.Tap(Strings.MENU_BLOB_DELETE);
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Directory.Exists(folder)), Screen.Dump());
            Assert.True(Screen.WaitFor(() => !Screen.Dump().Contains("image: ")), Screen.Dump());
            Assert.Empty(Screen.Popups);
        }
    }
}
