/*
 * Holds four edge distances. The constructor takes them in left, top, right, bottom order, not in
 * the order the properties are declared.
 */
namespace AldeLin.ViewModelController
{
    public class MNThickness
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }

        public MNThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
