/*
 * Draws a row of circle indicators on a Skia canvas and fills a run of them to mark a selected
 * range. A change to ItemsCount resizes the control. A change to any of the three bindable
 * properties invalidates the canvas, so the next paint redraws every circle from the current
 * values. Both colors are read once, in the constructor.
 */
using AldeLin.Utils;
using AldeLin.Utils.UI;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterControl : ContentView
    {
        SKColor _BorderColor;
        SKColor _BackgroundColor;
        /// <summary>
        /// Each circle occupies a slot of 2 * (7 + 3) = 20 units; this slot width sets both the
        /// spacing and the widths.
        /// </summary>
        int _Radius = 7;
        int _Margin = 3;

        public FooterControl()
        {
            InitializeComponent();

            _BackgroundColor = ColorHelper.GetXColor(NewColorArea.TitleToolbarBackground).ToSKColor();
            _BorderColor = ColorHelper.GetXColor(NewColorArea.Separator).ToSKColor();
        }

        void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;

            // clear the canvas / view
            canvas.Clear(_BackgroundColor);

            int x = _Radius + _Margin;
            int y = _Radius + _Margin;

            for (int i = 0; i < ItemsCount; i++)
            {
                // A circle is filled when it lies among the SelectedLength items ending at
                // SelectedStartIndex. With start 4 and length 2, circles 3 and 4 fill; a length of
                // 0 fills none.
                var fill = i > SelectedStartIndex - SelectedLength && i <= SelectedStartIndex;

                DrawCircle(canvas, x, y, fill);

                x += 2 * (_Radius + _Margin);
            }

            // Sizes the canvas to exactly the drawn slots, matching the width given to the control
            // when ItemsCount changes.
            _CircleIndicator.WidthRequest = ItemsCount * 2 * (_Radius + _Margin);
        }

        /// <summary>
        /// Paints a solid disc first when selected, then always strokes the outline on top, so
        /// filled and empty circles share one border.
        /// </summary>
        void DrawCircle(SKCanvas canvas, float x, float y, bool fill)
        {
            if (fill)
            {
                var fillPaint = new SKPaint()
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = _BorderColor
                };

                canvas.DrawCircle(x, y, _Radius, fillPaint);
            }

            var fillEmpty = new SKPaint()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = _BorderColor,
                StrokeWidth = 2
            };

            canvas.DrawCircle(x, y, _Radius, fillEmpty);
        }

        public static readonly BindableProperty ItemsCountProperty = BindableProperty.Create(nameof(ItemsCount), typeof(int), typeof(FooterControl), 0, propertyChanged: OnItemsCountChanged);

        public int ItemsCount
        {
            get { return (int)GetValue(ItemsCountProperty); }
            set { SetValue(ItemsCountProperty, value); }
        }

        public static readonly BindableProperty SelectedStartIndexProperty = BindableProperty.Create(nameof(SelectedStartIndex), typeof(int), typeof(FooterControl), 0, propertyChanged: OnPivotIndexChanged);

        public int SelectedStartIndex
        {
            get { return (int)GetValue(SelectedStartIndexProperty); }
            set { SetValue(SelectedStartIndexProperty, value); }
        }

        public static readonly BindableProperty SelectedLengthProperty = BindableProperty.Create(nameof(SelectedLength), typeof(int), typeof(FooterControl), 0, propertyChanged: OnSelectedLengthChanged);

        public int SelectedLength
        {
            get { return (int)GetValue(SelectedLengthProperty); }
            set { SetValue(SelectedLengthProperty, value); }
        }

        static void OnItemsCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fo = bindable as FooterControl;

            // Keeps the control as wide as its row of 20-unit slots; 5 items give 100.
            fo.WidthRequest = fo.ItemsCount * 2 * (fo._Radius + fo._Margin);

            fo.SetCircles();
        }

        static void OnPivotIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as FooterControl).AccentCircle();
        }

        static void OnSelectedLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as FooterControl).AccentCircle();
        }

        private void SetCircles()
        {
            // Invalidating the canvas schedules a new paint pass, which rebuilds all circles from
            // the current properties.
            _CircleIndicator.InvalidateSurface();
        }

        void AccentCircle()
        {
            _CircleIndicator.InvalidateSurface();
        }

        /// <summary>
        /// Drops the binding context and child content so the control lets go of its view model and
        /// views when FooterForm tears down.
        /// </summary>
        public void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
