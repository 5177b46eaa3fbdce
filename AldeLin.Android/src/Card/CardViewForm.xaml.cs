using System;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Point = SkiaSharp.SKPoint;
using PaintStyle = SkiaSharp.SKPaintStyle;
using Rect = SkiaSharp.SKRect;
using PaintSurfaceArgs = SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs;
using ListView = Xamarin.Forms.ListView;
using ImageButton = Xamarin.Forms.ImageButton;

namespace AldeLin.Card
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardViewForm : ContentPage
    {
        private CardViewModel _ViewModel;

        public CardViewForm(CardViewModel viewModel)
        {
            InitializeComponent();

            _ViewModel = viewModel;

            BindingContext = _ViewModel;

            this.LayoutRoot.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(CardItemSelected);

            ((CardViewModel)BindingContext).GetBarcodeButtonRectFunc = GetBarcodeButtonRect;
            ((CardViewModel)BindingContext).GetRowListRectFunc = GetRowListRect;
            ((CardViewModel)BindingContext).GetToolbarItemsRectFunc = GetToolbarItemsRect;
            ((CardViewModel)BindingContext).GetToolbarButtonRectFunc = GetToolbarItemRect;
            ((CardViewModel)BindingContext).GetRowItemsRectFunc = GetRowItemRect;

            ((CardViewModel)BindingContext).OnDestroy += OnDestroy;
        }

        private void OnDestroy()
        {
            if (BindingContext != null)
            {
                ((CardViewModel)BindingContext).OnDestroy -= OnDestroy;
            }

            Destroy();
        }

        private MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex, int buttonIndex)
        {
            return new MNRect(0, 0, 0, 0);
        }

        private MNRect GetRowListRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        private MNRect GetToolbarItemRect(string id)
        {
            return new MNRect(0, 0, 0, 0);
        }

        private MNRect GetToolbarItemsRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        private MNRect GetRowItemRect(int groupIndex, int rowIndex)
        {
            return new MNRect(0, 0, 0, 0);
        }

        void CardItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;

            listView.ScrollTo(e.SelectedItem, ScrollToPosition.MakeVisible, true);
        }

#if !IOS
        /*
         * Draws Plus or Minus boximage on canvas
         */
        void OnPaintingInc(object sender, PaintSurfaceArgs e)
        {
            Paint(e, true);
        }

        void OnPaintingDec(object sender, PaintSurfaceArgs e)
        {
            Paint(e, false);
        }

        void OnPaintingPrev(object sender, PaintSurfaceArgs e)
        {
            PaintPrevNext(sender, e, true);
        }

        void OnPaintingNext(object sender, PaintSurfaceArgs e)
        {
            PaintPrevNext(sender, e, false);
        }

        void PaintPrevNext(object sender, PaintSurfaceArgs e, bool prev)
        {
            var skView = (SkiaSharp.Views.Forms.SKCanvasView)sender;
            if (skView.BindingContext == null) return;

            var color = ((skView.BindingContext as CardItemRowViewModel).CacheableArrowColor);
            var surface = e.Surface;
            var canvas = surface.Canvas;

            canvas.Clear(SkiaSharp.SKColors.Transparent);

            var density = UIHelper.GetDensity();

            var height = surface.Canvas.LocalClipBounds.Height / 2;
            var width = surface.Canvas.LocalClipBounds.Width / 2;

            var paint = new SkiaSharp.SKPaint
            {
                IsAntialias = true,
                Style = SkiaSharp.SKPaintStyle.Fill,
                Color = Converter.MNColorToColorConverter.GetColorFromMNColor(color).ToSKColor(),
                StrokeWidth = 4 * density
            };

            var path = new SkiaSharp.SKPath
            {
                FillType = SkiaSharp.SKPathFillType.EvenOdd
            };

            if (prev)
            {
                path.MoveTo(width + 5 * density, height - 10 * density);
                path.LineTo(width + 5 * density, height + 10 * density);
                path.LineTo(width - 5 * density, height);
                path.LineTo(width + 5 * density, height - 10 * density);
            }
            else
            {
                path.MoveTo(width - 5 * density, height - 10 * density);
                path.LineTo(width - 5 * density, height + 10 * density);
                path.LineTo(width + 5 * density, height);
                path.LineTo(width - 5 * density, height - 10 * density);
            }

            path.Close();

            canvas.DrawPath(path, paint);
        }

        void Paint(PaintSurfaceArgs e, bool increase)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;

            canvas.Clear(SkiaSharp.SKColors.Transparent);

            var color = Utils.UI.ColorHelper.GetXColor(Utils.NewColorArea.ButtonTitleBackground);
            var paintCircle = new SkiaSharp.SKPaint
            {
                IsAntialias = true,
                Style = SkiaSharp.SKPaintStyle.Fill,
                Color = new SkiaSharp.SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255)),
            };

            var density = UIHelper.GetDensity();

            var height = surface.Canvas.LocalClipBounds.Height / 2;
            canvas.DrawCircle(height, height, 15 * density, paintCircle);

            var paint = new SkiaSharp.SKPaint
            {
                IsAntialias = true,
                Style = SkiaSharp.SKPaintStyle.Stroke,
                Color = SkiaSharp.SKColors.White,
                StrokeWidth = 4 * density
            };

            var path = new SkiaSharp.SKPath();

            if (increase)
            {
                path.MoveTo(height, height - 9 * density);
                path.LineTo(height, height + 9 * density);
            }
            path.MoveTo(height - 9 * density, height);
            path.LineTo(height + 9 * density, height);

            canvas.DrawPath(path, paint);
        }
#endif

        /*
         * Dispatch some events based on clicked button
         */
        void OnItemClicked(object arg1, object arg2)
        {
            ((CardViewModel)BindingContext).OnCardItemButtonCommand((CardItemRowViewModel)arg1, (MNRect)arg2);
        }

        void OnBarcodeClicked(object sender, EventArgs e)
        {
            var o = (((CardItemRowViewModel)((sender as ImageButton).CommandParameter)));
            MNRect buttonPos = null;
#if IOS
            buttonPos = new MNRect(o.ImageBarcodePosition.Left, o.ImageBarcodePosition.Top, o.ImageBarcodePosition.Width, o.ImageBarcodePosition.Height);
#endif

            ((CardViewModel)BindingContext).OnBarcodeButtonCommand(o, buttonPos);
        }

        void OnExtraActionClicked(object sender, EventArgs e)
        {
            ((CardViewModel)BindingContext).OnExtraActionButtonCommand(((CardItemRowViewModel)((sender as ImageButton).CommandParameter)));
        }

        void IncreaseButtonClicked(object sender, EventArgs e)
        {
            var row = (CardItemRowViewModel)sender;
            ((CardViewModel)BindingContext).OnIncreaseButtonCommand(row);
        }

        void DecreaseButtonClicked(object sender, EventArgs e)
        {
            var row = (CardItemRowViewModel)sender;
            ((CardViewModel)BindingContext).OnDecreaseButtonCommand(row);
        }

        void OnCardItemClicked(object sender, EventArgs e)
        {
            var o = ((CardItemRowViewModel)(((ImageButton)sender).CommandParameter));

            MNRect buttonPos = null;
#if IOS
            buttonPos = new MNRect(o.ImageCardPosition.Left, o.ImageCardPosition.Top, o.ImageCardPosition.Width, o.ImageCardPosition.Height);
#endif

            ((CardViewModel)BindingContext).OnCardItemButtonCommand(o, buttonPos);
        }

        void PrevButtonClicked(object sender, EventArgs e)
        {
            var o = (((CardItemRowViewModel)(((Grid)sender).BindingContext)));
            ((CardViewModel)BindingContext).OnPreviousImageButtonCommand(o);
        }

        void NextButtonClicked(object sender, EventArgs e)
        {
            var o = (((CardItemRowViewModel)(((Grid)sender).BindingContext)));
            ((CardViewModel)BindingContext).OnNextImageButtonCommand(o);
        }

        private void Destroy()
        {
            this.LayoutRoot.ItemSelected -= new EventHandler<SelectedItemChangedEventArgs>(CardItemSelected);

            _Header.Destroy();
            _Toolbar.Destroy();
            _Navigation.Destroy();
            _ViewModel = null;
            BindingContext = null;
            Content = null;
        }
    }
}
