/*
 * Hosts a native Android signature drawing panel inside a Xamarin.Forms view and wires it to a
 * bound SignatureViewModel. The view model gets two callbacks: one saves the drawing as a JPEG and
 * the other clears it. Its OnDestroy event tears the view down, restoring orientation and dropping
 * references.
 */
using SkiaSharp;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using System.IO;
using TouchTracking;
using TouchTracking.Forms;
using SkiaSharp.Views.Forms;
using Android.Graphics;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AldeLin.X.Platform.Utils;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using PointF = Android.Graphics.PointF;
using Android.Views;
using Path = Android.Graphics.Path;
using Android.Runtime;
using Java.Lang;
using Exception = System.Exception;
using Object = System.Object;

namespace AldeLin.Card.Signature
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureViewAndroid : ContentView
    {
        SignatureViewControl _SignaturePanel;

        public SignatureViewAndroid()
        {
            InitializeComponent();

            _SignaturePanel = new SignatureViewControl(CrossCurrentActivity.Current.Activity, null);
            // Stroke width is 5 scaled by the density, for example 10 at density 2; the callback
            // passed last hides the sign-here prompt.
            float strokeWidth = 5 * UIHelper.GetDensity();
            _SignaturePanel.SetCurrentPaint(strokeWidth, Android.Graphics.Color.Black, Android.Graphics.Color.White, () => { _lblPleaseSignHere.IsVisible = false; });

			_HostOfAndroidControl.Children.Add(_SignaturePanel);
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Runs only for a non-null context; the as-casts below expect it to be a
            // SignatureViewModel.
            if (this.BindingContext != null)
            {
                // Phones are forced into landscape; tablets keep their current orientation.
                if (!UIHelper.IsDeviceTablet())
                {
                    DependencyService.Get<IOrientationHandler>().ForceLandscape();
                }
                else
                {
                    DependencyService.Get<IOrientationHandler>().ForceActualOrientation();
                }
                (this.BindingContext as SignatureViewModel).SaveCallback = SaveSignature;
                (this.BindingContext as SignatureViewModel).ReShowCallback = ReShow;
                (this.BindingContext as SignatureViewModel).OnDestroy += SignatureViewOnDestroy;
            }
        }

        private void SignatureViewOnDestroy()
        {
            // Unsubscribe while BindingContext is still set, because Destroy clears it.
            if (this.BindingContext != null)
            {
                (this.BindingContext as SignatureViewModel).OnDestroy -= SignatureViewOnDestroy;
            }
            Destroy();
        }

        private void ReShow()
        {
            // Reshowing reuses the clear handler, emptying the panel and showing the prompt again.
            BtnClearClicked(null, null);
        }

        private void SaveSignature(string filePath, Action savedCallback)
        {
            // savedCallback runs only after the JPEG has been fully written.
            MNPlatform.Inst.BeginInvoke(async () =>
            {
                await WriteableBitmapToStorageFile(filePath);
                savedCallback();
            });
        }

        private async Task WriteableBitmapToStorageFile(string fileName)
        {
            // The file is opened with WriteNew access, and the stream is disposed once compression
            // at quality 80 finishes.
            using (var jpgStream = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName, MNFileAccess.WriteNew))
            {
                await _SignaturePanel.getBitmap().CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, jpgStream);
            }
        }

        void BtnClearClicked(object arg1, MNRect arg2)
        {
            _SignaturePanel.Clear();
            _lblPleaseSignHere.IsVisible = true;
        }

        void Destroy()
        {
            // Undoes the orientation change made when the view model was bound.
            DependencyService.Get<IOrientationHandler>().Reset();

            _SignaturePanel = null;
            BindingContext = null;
            Content = null;
        }
    }
}
