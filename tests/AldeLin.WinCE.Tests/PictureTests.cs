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
        // (p) The blob fields of Trey Research's card: the camera's picture is uploaded to the ERP stand-in, which stores
        // it in its data folder, and delete removes it; a signature drawn with the mouse is uploaded as its image.
        static void APictureAndASignatureAreUploaded(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customers");
            TapRow(WaitFor(() => View<ListForm>()), "FirstLineColId", "C00020 Trey Research");
            WaitFor(() => View<CardForm>());

            // the camera dialog hands in the picture: small enough, it is sent at its size, no size to choose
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
            ChooseMenuItem("Take a photo");
            var stored = WaitFor(() => Blob(erp, "Picture"));
            using (var image = new Bitmap(stored))
            {
                Check(image.Width == 200 && image.Height == 150, "the stand-in holds the picture at its size: " + image.Size);
                Check(image.GetPixel(100, 75).R > 200 && image.GetPixel(100, 75).G < 60 && image.GetPixel(5, 5).G > 200, "the stand-in holds the picture");
            }
            NoBox();

            // Delete asks; Yes removes the stand-in's file
            TapCard("Picture");
            ChooseMenuItemThatMayAsk("Delete");
            Answer(AldeLin.Resources.Strings.Strings.DELETE_QUESTION, AldeLin.Resources.Strings.Strings.YES_BUTTON_TEXT);
            WaitFor(() => Blob(erp, "Picture") == null ? "deleted" : null);

            // a stroke drawn across the pad, OK: the stand-in holds the image of the stroke
            TapCard("Signature");
            ChooseMenuItem("Upload");
            var pad = WaitFor(() => View<SignatureForm>());
            var ink = OnUi(() => Find<InkBox>(pad));
            var size = OnUi(() => ink.ClientSize);
            OnUi(() =>
            {
                Invoke(ink, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, size.Height / 2, 0));
                for (int x = 20; x <= size.Width - 10; x += 10)
                    Invoke(ink, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x, size.Height / 2, 0));
                Invoke(ink, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, size.Width - 10, size.Height / 2, 0));
            });
            Ok(Editor());
            var signature = WaitFor(() => Blob(erp, "Signature"));
            using (var image = new Bitmap(signature))
            {
                Check(image.GetPixel(image.Width / 2, image.Height / 2).R < 100, "the stroke shows on the signature: " + image.GetPixel(image.Width / 2, image.Height / 2));
                Check(image.GetPixel(image.Width / 2, 2).R > 200, "beside the stroke the signature is blank: " + image.GetPixel(image.Width / 2, 2));
            }

            // the card closes: the customers' list is on top, as the jobs before left a list or card
            var card = View<CardForm>();
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(card), "_CloseButton")));
            WaitFor(() => card.Visible && !card.IsDisposed ? null : "closed");
        }

        /// <summary>The file the ERP stand-in holds for C00020's blob field, or null.</summary>
        static string Blob(ErpStandIn erp, string field)
        {
            var folder = Path.Combine(erp.Data, "blobs", "Customer", "C00020", field);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }
    }
}
