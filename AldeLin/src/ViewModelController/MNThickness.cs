/*
 * Holds four mutable edge distances; the constructor takes them in left, top, right, bottom order,
 * which differs from the order the properties are declared.
 */
namespace AldeLin.ViewModelController
{
    public class MNThickness
    {
        public MNThickness(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Bottom { get; set; }

        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }
    }
}
