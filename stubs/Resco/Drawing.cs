// Stand-in for Resco.Drawing (Resco MobileForms): the content alignment enum and the drawing helpers
// that the other stand-in pieces share.
using System.Drawing;

namespace Resco.Drawing
{
    public enum Alignment
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        CenterLeft = MiddleLeft,
        Default = TopLeft
    }

    internal static class Draw
    {
        public static StringFormat Format(Alignment a, bool wordWrap)
        {
            StringFormat f = new StringFormat();
            int i = (int)a;
            f.Alignment = (i % 3) == 0 ? StringAlignment.Near : (i % 3) == 1 ? StringAlignment.Center : StringAlignment.Far;
            f.LineAlignment = (i / 3) == 0 ? StringAlignment.Near : (i / 3) == 1 ? StringAlignment.Center : StringAlignment.Far;
            if (!wordWrap)
                f.FormatFlags |= StringFormatFlags.NoWrap;
            f.Trimming = StringTrimming.EllipsisCharacter;
            return f;
        }

        /// <summary>Where a picture of the given size sits in the area for the alignment.</summary>
        public static Rectangle Place(Rectangle area, Size size, Alignment a)
        {
            int i = (int)a;
            int x = (i % 3) == 0 ? area.X : (i % 3) == 1 ? area.X + (area.Width - size.Width) / 2 : area.Right - size.Width;
            int y = (i / 3) == 0 ? area.Y : (i / 3) == 1 ? area.Y + (area.Height - size.Height) / 2 : area.Bottom - size.Height;
            return new Rectangle(x, y, size.Width, size.Height);
        }

        public static void Fill(System.Drawing.Graphics g, Color c, Rectangle r)
        {
            if (c.A == 0 || r.Width <= 0 || r.Height <= 0)
                return;
            using (SolidBrush b = new SolidBrush(c))
                g.FillRectangle(b, r);
        }

        public static void Border(System.Drawing.Graphics g, Color c, int thickness, Rectangle r)
        {
            if (c.A == 0 || thickness <= 0 || r.Width <= 0 || r.Height <= 0)
                return;
            using (Pen p = new Pen(c, thickness))
                g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
        }

        public static void Text(System.Drawing.Graphics g, string text, Font font, Color color, Rectangle r, Alignment a, bool wordWrap)
        {
            if (string.IsNullOrEmpty(text) || r.Width <= 0 || r.Height <= 0)
                return;
            using (SolidBrush b = new SolidBrush(color))
            using (StringFormat f = Format(a, wordWrap))
                g.DrawString(text, font ?? SystemFonts.DefaultFont, b, r, f);
        }

        /// <summary>Draws the image; autoTransparent leaves out the colour of its top left pixel.</summary>
        public static void Image(System.Drawing.Graphics g, Image image, Rectangle r, bool stretch, Alignment a, bool autoTransparent = false)
        {
            if (image == null || r.Width <= 0 || r.Height <= 0)
                return;
            Rectangle place = stretch ? r : Place(r, image.Size, a);
            Color key = autoTransparent && image is Bitmap ? ((Bitmap)image).GetPixel(0, 0) : Color.Empty;
            using (System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes())
            {
                if (!key.IsEmpty)
                    attributes.SetColorKey(key, key);
                g.DrawImage(image, place, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }
}
