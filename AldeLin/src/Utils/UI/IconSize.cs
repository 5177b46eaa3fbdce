/*
 * Plain holders for icon geometry and tint: IconSize stores a width and height, and
 * IconConversionDescriptor pairs an IconSize with an MNColor to describe one rendered variant of
 * an icon.
 */
namespace AldeLin.Utils.UI
{
    using AldeLin.ViewModelController;

    public class IconSize
    {
        /// <summary>
        /// Passes the width for both dimensions, so IconSize(32) is 32 by 32.
        /// </summary>
        public IconSize(int width)
            : this(width, width)
        {
        }

        public IconSize(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class IconConversionDescriptor
    {
        public IconConversionDescriptor(IconSize size, MNColor color)
        {
            this.Size = size;
            this.Color = color;
        }

        public IconSize Size { get; set; }

        public MNColor Color { get; set; }
    }
}
