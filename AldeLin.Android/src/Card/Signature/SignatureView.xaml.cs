/*
 * Collects a finger-drawn signature on a SkiaSharp canvas and saves it to a file. Touch events
 * build one SKPath per touch id. After each change, UpdateBitmap repaints every stroke onto an
 * off-screen bitmap and invalidates the canvas, whose paint handler copies that bitmap to the
 * screen. When a SignatureViewModel becomes the binding context, it receives the save and re-show
 * callbacks and a destroy event. Orientation is forced at that point and reset on destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.X.Platform.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Card.Signature
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureView : ContentView
    {
        /// <summary>
        /// Strokes still being drawn, keyed by touch id so several fingers can draw at once.
        /// </summary>
        Dictionary<long, SKPath> _InProgressPaths = new Dictionary<long, SKPath>();
        /// <summary>
        /// Finished strokes, repainted in order on every bitmap update.
        /// </summary>
        List<SKPath> _CompletedPaths = new List<SKPath>();
        /// <summary>
        /// Off-screen bitmap holding the rendered signature. It is created on the first paint, so
        /// UpdateBitmap and saving rely on a paint having happened.
        /// </summary>
        SKBitmap _Skbitmap;
        SKPaint _Paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            StrokeWidth = 6
        };

        public SignatureView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context occurs when Destroy clears it, so nothing is wired up then.
            if (BindingContext == null)
                return;

            if (UIHelper.IsDeviceTablet())
            {
                DependencyService.Get<IOrientationHandler>().ForceActualOrientation();
            }
            else
            {
                DependencyService.Get<IOrientationHandler>().ForceLandscape();
            }


            (BindingContext as SignatureViewModel).SaveCallback = SaveSignature;
            (BindingContext as SignatureViewModel).ReShowCallback = ReShow;
            (BindingContext as SignatureViewModel).OnDestroy += SignatureViewOnDestroy;
        }

        /// <summary>
        /// Unsubscribes before calling Destroy because Destroy sets BindingContext to null, and the
        /// handler could not be removed afterwards.
        /// </summary>
        void SignatureViewOnDestroy()
        {
            if (BindingContext != null)
                (BindingContext as SignatureViewModel).OnDestroy -= SignatureViewOnDestroy;
            Destroy();
        }

        void ReShow()
        {
            BtnClearClicked(null, null);
        }

        void SaveSignature(string filePath, Action savedCallback)
        {
            // The write is awaited, so savedCallback runs only after the encoded data has been
            // copied into the file.
            MNPlatform.Inst.BeginInvoke(async () =>
            {
                await WriteableBitmapToStorageFile(filePath);
                savedCallback();
            });
        }

        async Task WriteableBitmapToStorageFile(string fileName)
        {
            using (SKImage image = SKImage.FromBitmap(_Skbitmap))
            {
                // Encode with no arguments uses SKImage's default encoding.
                SKData data = image.Encode();
                using (Stream jpgStream = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName, MNFileAccess.WriteNew))
                {
                    await data.AsStream().CopyToAsync(jpgStream);
                }
            }
        }

        /// <summary>
        /// Both arguments are unused, which lets ReShow call this with nulls. Only completed
        /// strokes are cleared, so any stroke still in progress is redrawn.
        /// </summary>
        void BtnClearClicked(object arg1, MNRect arg2)
        {
            _CompletedPaths.Clear();
            // erase the bitmap and redraw the control
            canvasView.InvalidateSurface();
            UpdateBitmap();
            _lblPleaseSignHere.IsVisible = true;
        }

        void CanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            // The bitmap only grows and never shrinks. For example, an 800x400 bitmap painted at
            // 600x900 becomes 800x900, with the old image copied to its top-left over a white
            // background.
            if (_Skbitmap == null)
            {
                _Skbitmap = new SKBitmap(info.Width, info.Height, false);
            }
            else if (_Skbitmap.Width < info.Width || _Skbitmap.Height < info.Height)
            {
                SKBitmap newBitmap = new SKBitmap(Math.Max(_Skbitmap.Width, info.Width),
                                                  Math.Max(_Skbitmap.Height, info.Height),
                                                  false);
                using (SKCanvas cnv = new SKCanvas(newBitmap))
                {
                    cnv.Clear(SKColor.Parse("FFFFFF"));
                    cnv.DrawBitmap(_Skbitmap, 0, 0);
                }

                _Skbitmap = newBitmap;
            }

            // Clear the SKCanvas
            canvas.Clear(SKColor.Parse("FFFFFF"));

            // Draw the bitmap
            canvas.DrawBitmap(_Skbitmap, 0, 0);
        }

        // Touch-tracking event handler
        void TouchEffectTouchAction(object sender, TouchActionEventArgs args)
        {
            _lblPleaseSignHere.IsVisible = false;

            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A second Pressed for an id that is already drawing is ignored, so the
                    // existing stroke is kept.
                    if (!_InProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        path.MoveTo(ConvertToPixel(args.Location));
                        _InProgressPaths.Add(args.Id, path);

                        // Update the in-progress bitmap path
                        UpdateBitmap();
                    }
                    break;
                case TouchActionType.Moved:
                    if (_InProgressPaths.ContainsKey(args.Id))
                    {
                        _InProgressPaths[args.Id].LineTo(ConvertToPixel(args.Location));

                        UpdateBitmap();
                    }
                    break;
                // On release the stroke moves to the completed list and stays in the signature.
                case TouchActionType.Released:
                    if (_InProgressPaths.ContainsKey(args.Id))
                    {
                        _CompletedPaths.Add(_InProgressPaths[args.Id]);
                        _InProgressPaths.Remove(args.Id);
                        UpdateBitmap();
                    }
                    break;
                // On exit the stroke is dropped rather than completed, so it disappears from the
                // bitmap.
                case TouchActionType.Exited:
                    if (_InProgressPaths.ContainsKey(args.Id))
                    {
                        _InProgressPaths.Remove(args.Id);
                        UpdateBitmap();
                    }
                    break;
            }
        }

        void UpdateBitmap()
        {
            // Rebuilds the whole image from scratch each time: white background, then completed
            // strokes, then in-progress strokes on top.
            using (SKCanvas cnv = new SKCanvas(_Skbitmap))
            {
                cnv.Clear(SKColor.Parse("FFFFFF"));

                foreach (SKPath path in _CompletedPaths)
                {
                    cnv.DrawPath(path, _Paint);
                }

                foreach (SKPath path in _InProgressPaths.Values)
                {
                    cnv.DrawPath(path, _Paint);
                }
            }

            canvasView.InvalidateSurface();
        }

        /// <summary>
        /// Maps view units to canvas pixels by the ratio of their sizes. For example, a 1080-pixel
        /// canvas in a 360-unit-wide view maps a touch at x=100 to pixel x=300.
        /// </summary>
        SKPoint ConvertToPixel(TouchTrackingPoint pt)
        {
            return new SKPoint((float)(canvasView.CanvasSize.Width * pt.X / canvasView.Width),
                               (float)(canvasView.CanvasSize.Height * pt.Y / canvasView.Height));
        }

        void Destroy()
        {
            // Undoes the orientation forced in OnBindingContextChanged.
            DependencyService.Get<IOrientationHandler>().Reset();
            _Skbitmap = null;
            _InProgressPaths = null;
            _CompletedPaths = null;
            this.BindingContext = null;
            this.Content = null;
        }
    }
}
