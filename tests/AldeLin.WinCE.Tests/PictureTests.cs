using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Card.Signature;
using AldeLin.Controls;
using AldeLin.List;
using AldeLin.Utils.CustomMessageBox;
using Resco.Controls.OutlookControls;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The blob fields of Trey Research's card: the camera's picture is uploaded to the ERP stand-in, which stores
        // it in its data folder, and delete removes it; a signature drawn with the mouse is uploaded as its image.
        static void APictureAndASignatureAreUploaded(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customers");
            TapRow(WaitFor(() => View<ListForm>()), "FirstLineColId", "C00020 Trey Research");
            WaitFor(() => View<CardForm>());

            // with no picture yet the Picture row's one action, Take a photo, runs at once: the camera dialog hands in
            // the picture; small enough, it is sent at its size, no size to choose
            var camera = Path.Combine(erp.Data, "..", "camera.jpg");
            using (var bitmap = new Bitmap(200, 150))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Red, 50, 37, 100, 75);
                }
                bitmap.Save(camera, ImageFormat.Jpeg);
            }
            Environment.SetEnvironmentVariable("ALDELIN_CAMERA_IMAGE", camera);
            TapCard("Picture");
            var stored = WaitFor(() => Blob(erp, "Picture"));
            using (var image = new Bitmap(stored))
            {
                Check(image.Width == 200 && image.Height == 150, "the stand-in holds the picture at its size: " + image.Size);
                Check(image.GetPixel(100, 75).R > 200 && image.GetPixel(100, 75).G < 60 && image.GetPixel(5, 5).G > 200, "the stand-in holds the picture");
            }
            NoBox();

            // View fetches the picture back and hands it to the system to open (this machine has no program for it)
            TapCard("Picture");
            ChooseMenuItemThatMayAsk("View");
            Answer("No application was found to open it.", null);

            // Delete asks; Yes removes the stand-in's file
            TapCard("Picture");
            ChooseMenuItemThatMayAsk("Delete");
            Answer(AldeLin.Resources.Strings.Strings.DELETE_QUESTION, AldeLin.Resources.Strings.Strings.YES_BUTTON_TEXT);
            WaitFor(() => Blob(erp, "Picture") == null ? "deleted" : null);

            // a stroke drawn across the pad, OK: the stand-in holds the image of the stroke (with no signature yet the
            // Signature row's one action, Upload, opens the pad at once)
            TapCard("Signature");
            var pad = WaitFor(() => View<SignatureForm>());
            var ink = OnUi(() => Find<InkBox>(pad));
            var size = OnUi(() => ink.ClientSize);
            // a stroke down the pad's middle, cleared by the clear button, then one across it
            Stroke(ink, new Point(size.Width / 2, 10), new Point(size.Width / 2, size.Height - 10));
            Click(OnUi(() => Field<UIButton>(pad, "_BtnClear")));
            Stroke(ink, new Point(10, size.Height / 2), new Point(size.Width - 10, size.Height / 2));
            Ok(Editor());
            var signature = WaitFor(() => Blob(erp, "Signature"));
            using (var image = new Bitmap(signature))
            {
                Check(image.GetPixel(image.Width / 4, image.Height / 2).R < 100, "the stroke shows on the signature: " + image.GetPixel(image.Width / 4, image.Height / 2));
                Check(image.GetPixel(image.Width / 2, 12).R > 200, "the cleared stroke is gone: " + image.GetPixel(image.Width / 2, 12));
            }

            // the card closes: the customers' list is on top, as the jobs before left a list or card
            var card = View<CardForm>();
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(card), "_CloseButton")));
            WaitFor(() => card.Visible && !card.IsDisposed ? null : "closed");
        }

        /// <summary>The mouse drawn with its button down from one point to the other, in steps of 10.</summary>
        static void Stroke(InkBox ink, Point from, Point to)
        {
            OnUi(() =>
            {
                CheckShown(ink, from, "the signature pad");
                CheckShown(ink, to, "the signature pad");
                Invoke(ink, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                int steps = Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y)) / 10;
                for (int i = 1; i <= steps; i++)
                    Invoke(ink, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps, 0));
                Invoke(ink, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            });
        }

        /// <summary>The file the ERP stand-in holds for C00020's blob field, or null.</summary>
        static string Blob(ErpStandIn erp, string field)
        {
            var folder = Path.Combine(erp.Data, "blobs", "Customer", "C00020", field);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }
    }
}
