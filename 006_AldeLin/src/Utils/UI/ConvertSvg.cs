using AldeLin.Resources;
using SkiaSharp;
using Svg.Skia;

namespace AldeLin.Utils.UI
{
    /// <summary>
    /// No members here beyond the constructor.
    /// </summary>
    public class ConvertSvg : ISvgConverter
    {
        public ConvertSvg()
        {
        }
    }
}
