// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: a Xamarin.Forms View that, when it is sized or asked
// to redraw, makes a real SkiaSharp raster surface of its size and raises PaintSurface over it.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// With no screen behind the view there is one pixel per unit, so ignoring the pixel scaling
        /// changes nothing; the property is kept for the views that set it.
        /// </summary>
        public bool IgnorePixelScaling
        {
            get { return (bool)GetValue(IgnorePixelScalingProperty); }
            set { SetValue(IgnorePixelScalingProperty, value); }
        }

        /// <summary>
        /// The size in pixels of the surface last drawn; empty until the view is drawn.
        /// </summary>
        public SKSize CanvasSize { get; private set; }

        public void InvalidateSurface()
        {
            // The laid-out size wins; before any layout the requested size is used.
            double width = Width > 0 ? Width : WidthRequest;
            double height = Height > 0 ? Height : HeightRequest;
            int pixelWidth = (int)Math.Ceiling(width);
            int pixelHeight = (int)Math.Ceiling(height);
            if (pixelWidth <= 0 || pixelHeight <= 0)
                return;

            var info = new SKImageInfo(pixelWidth, pixelHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            CanvasSize = new SKSize(info.Width, info.Height);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
