/*
 * Holds a mutable rectangle as position and size in doubles; Zero builds a new all-zero instance
 * on each access, so changing one result never affects another.
 */
namespace AldeLin.ViewModelController
{
    public class MNRect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public MNRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static MNRect Zero
        {
            get { return new MNRect(0, 0, 0, 0); }
        }
    }
}
