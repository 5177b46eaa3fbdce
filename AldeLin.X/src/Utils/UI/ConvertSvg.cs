using AldeLin.Resources;
using SkiaSharp;
using Svg.Skia;
using System.IO;

namespace AldeLin.Utils.UI
{
    /// <summary>
    /// Renders SVG icons into PNG files of the requested size, painted in the requested colour.
    /// </summary>
    public class ConvertSvg : ISvgConverter
    {
        public ConvertSvg()
        {
        }

        /// <summary>
        /// The picture is stretched to the descriptor's size; with a colour, every drawn pixel
        /// takes that colour and keeps its own transparency.
        /// </summary>
        public void CreatePNG(Stream inStream, Stream outStream, IconConversionDescriptor descriptor)
        {
            using (var svg = new SKSvg())
            using (var bitmap = new SKBitmap(new SKImageInfo(descriptor.Size.Width, descriptor.Size.Height, SKColorType.Rgba8888, SKAlphaType.Premul)))
            {
                SKPicture picture = svg.Load(inStream);
                using (var canvas = new SKCanvas(bitmap))
                using (var paint = new SKPaint())
                {
                    canvas.Clear(SKColors.Transparent);
                    canvas.Scale(descriptor.Size.Width / picture.CullRect.Width, descriptor.Size.Height / picture.CullRect.Height);
                    if (descriptor.Color != null)
                    {
                        paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor(descriptor.Color.R, descriptor.Color.G, descriptor.Color.B, descriptor.Color.A), SKBlendMode.SrcIn);
                    }
                    canvas.DrawPicture(picture, paint);
                }

                using (SKImage image = SKImage.FromBitmap(bitmap))
                using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    data.SaveTo(outStream);
                }
            }
        }
    }
}
