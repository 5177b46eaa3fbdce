using System;
using System.IO;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Content;
using SkiaSharp;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The picture job: on a customer's card the Picture field (a blob field) takes a picture from the camera or a
    /// file, which the ERP stand-in stores in its data folder; view shows it, delete removes it.
    /// </summary>
    public class PictureJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public PictureJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>A picture of the camera: white, a red square at its middle, as a JPEG file.</summary>
        internal static string WriteImage(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawRect(width / 4, height / 4, width / 2, height / 2, new SKPaint { Color = SKColors.Red });
                using (var file = File.Create(path))
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            }
            return path;
        }

        /// <summary>The file the stand-in holds for C00040's Picture, or null.</summary>
        private string Stored()
        {
            var folder = Path.Combine(_Server.DataFolder, "blobs", "Customer", "C00040", "Picture");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }

        /// <summary>The path of the file a content:// or file:// uri of the device names.</summary>
        internal static string FileOf(object uri)
        {
            var path = ((global::Android.Net.Uri)uri).Path;
            return uri.ToString().StartsWith("content:") ? path.Substring("/files".Length) : path;
        }

        /// <summary>Logs in and opens C00040's card: it shows the row.</summary>
        internal static void OpenAlpineSkiHouse(string configuration, int port, string row)
        {
            LoginJobTests.LogInToTheHomeMenu(configuration, port);
            Screen.Tap("Customers");
            Assert.True(Screen.WaitForText("row: C00050 Relecloud | Seattle"), Screen.Dump());
            Screen.Tap("C00040 Alpine Ski House");
            Assert.True(Screen.WaitForText("row: " + row), Screen.Dump());
        }

        [Fact]
        public void ATakenPictureIsStoredViewedSavedAndDeleted()
        {
            OpenAlpineSkiHouse("ACME pictures", _Server.Port, "Picture");

            // the camera takes a picture; its original size is chosen: the stand-in holds the JPEG the app made of it
            Screen.Tap("Picture");
            Assert.True(Screen.WaitForText("row: Take a photo"), Screen.Dump());
            Screen.Tap("Take a photo");
            ActivityHost.TakePicture(WriteImage(1600, 1200));
            Assert.True(Screen.WaitForText("button: Original"), Screen.Dump());
            Screen.Tap("Original");
            Assert.True(Screen.WaitFor(() => Stored() != null), Screen.Dump());
            // the card shows the stored picture once its upload has ended
            LoginJobTests.WaitForTheStartUp();
            var stored = Stored();
            Assert.NotNull(stored);
            AssertIsThePicture(File.ReadAllBytes(stored), 1600, 1200);

            // View hands the device's viewer the stand-in's bytes; Save hands them to the share sheet
            // (the host's lists keep what earlier tests of this process opened and shared)
            int viewed = ActivityHost.Viewed.Count, shared = ActivityHost.Shared.Count;
            Screen.Tap("Picture");
            Screen.Tap("View");
            Assert.True(Screen.WaitFor(() => ActivityHost.Viewed.Count > viewed), Screen.Dump());
            Assert.Equal(File.ReadAllBytes(stored), File.ReadAllBytes(FileOf(ActivityHost.Viewed.Last().Data)));
            Screen.Tap("Picture");
            Screen.Tap("Save");
            Assert.True(Screen.WaitFor(() => ActivityHost.Shared.Count > shared), Screen.Dump());
            Assert.Equal(File.ReadAllBytes(stored), File.ReadAllBytes(FileOf(ActivityHost.Shared.Last().Extras.Get(Intent.ExtraStream))));
            Assert.Empty(Screen.Popups);

            // Delete asks: No keeps the stand-in's file, Yes removes it
            Screen.Tap("Picture");
            Screen.Tap("Delete");
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.NO_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Equal(stored, Stored());
            Screen.Tap("Picture");
            Screen.Tap("Delete");
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Stored() == null), Screen.Dump());
            // the card shows the deleted picture once its refresh after the delete has ended
            Screen.WaitFor(() => !Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress);

            // Upload picks a file: a picture small enough is sent at its size, with no size to choose
            Screen.Tap("Picture");
            Screen.Tap("Upload");
            ActivityHost.PickFile(WriteImage(200, 150));
            Assert.True(Screen.WaitFor(() => Stored() != null), Screen.Dump());
            AssertIsThePicture(File.ReadAllBytes(Stored()), 200, 150);
            Assert.Empty(Screen.Popups);
        }

        /// <summary>The file the stand-in holds for C00040's Signature, or null.</summary>
        private string StoredSignature()
        {
            var folder = Path.Combine(_Server.DataFolder, "blobs", "Customer", "C00040", "Signature");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }

        [Fact]
        public void ASignatureDrawnAsStrokesIsUploadedAsItsImage()
        {
            OpenAlpineSkiHouse("ACME signature", _Server.Port, "Signature");

            // with no signature yet the row's one action, Upload, opens the pad; Cancel closes it and uploads nothing
            Screen.Tap("Signature");
            Assert.True(Screen.WaitForText("label: " + Strings.PLEASE_SIGN_HERE_LABEL), Screen.Dump());
            Screen.Draw((100, 100), (300, 300));
            Screen.Tap(Strings.CANCEL_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => Screen.Popups.Count == 0), Screen.Dump());
            Assert.Null(StoredSignature());

            // a stroke drawn, OK: the stand-in holds the image of the stroke
            Screen.Tap("Signature");
            Assert.True(Screen.WaitForText("label: " + Strings.PLEASE_SIGN_HERE_LABEL), Screen.Dump());
            // a stroke down the pad, cleared: the prompt shows again; then a stroke across it
            Screen.Draw((400, 20), (400, 460));
            Assert.DoesNotContain("label: " + Strings.PLEASE_SIGN_HERE_LABEL, Screen.Dump());
            Screen.Tap("btnClear");
            Assert.Contains("label: " + Strings.PLEASE_SIGN_HERE_LABEL, Screen.Dump());
            Screen.Draw((100, 240), (400, 240), (700, 240));
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => StoredSignature() != null), Screen.Dump());
            Assert.True(Screen.WaitForText("button: Signature extraActionButtonLayout"), "the card signs the signature: " + Screen.Dump());
            using (var image = SKBitmap.Decode(File.ReadAllBytes(StoredSignature())))
            {
                Assert.True(image.GetPixel(250, 240).Red < 100, "on the stroke: " + image.GetPixel(250, 240));
                Assert.True(image.GetPixel(400, 100).Red > 200, "where the cleared stroke was: " + image.GetPixel(400, 100));
                Assert.True(image.GetPixel(100, 100).Red > 200, "where the cancelled stroke was: " + image.GetPixel(100, 100));
            }
        }

        /// <summary>A JPEG of the camera's picture at its size: white, red at its middle.</summary>
        private static void AssertIsThePicture(byte[] jpeg, int width, int height)
        {
            using (var bitmap = SKBitmap.Decode(jpeg))
            {
                Assert.Equal(new[] { width, height }, new[] { bitmap.Width, bitmap.Height });
                var middle = bitmap.GetPixel(width / 2, height / 2);
                var corner = bitmap.GetPixel(10, 10);
                Assert.True(middle.Red > 200 && middle.Green < 60 && corner.Green > 200, middle + " " + corner);
            }
        }
    }
}
