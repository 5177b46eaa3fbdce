/*
 * Provides a title bar view whose height follows the bound view model's font styles and the user's
 * font size change, and which passes its two icon buttons' clicks on to that view model along with
 * the tapped rectangle. Each binding context change recomputes the height and, only the first
 * time, sets the buttons' automation ids. A view model that exposes a Destroyed slot receives
 * Destroy, which later unhooks the clicks and drops the context and content. A Skia paint handler
 * draws a close cross.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using AldeLin.Style;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderControl : ContentView
    {
        /// <summary>
        /// Base height in units, before any font scaling is applied.
        /// </summary>
        private int _DefaultHeaderHeight = 50;

        /// <summary>
        /// Reads and writes only the first-line label's size.
        /// </summary>
        public double FontSize
        {
            get
            {
                return this._FirstLineLabel.FontSize;
            }
            set
            {
                this._FirstLineLabel.FontSize = value;
            }
        }

        /// <summary>
        /// Stays 0 until a TitlebarDescriptorViewModel is bound, because only
        /// OnBindingContextChanged sets it.
        /// </summary>
        public int HeaderHeight
        {
            get;
            private set;
        }

        public Thickness HeaderPadding
        {
            get
            {
                return new Thickness(UIHelper.GetHeaderPadding(), 0);
            }
        }

        public HeaderControl()
        {
            InitializeComponent();

            _LeftButton.Clicked += OnLeftButtonClicked;
            _RightButton.Clicked += OnRightButtonClicked;
        }

        /// <summary>
        /// The binding context must be a TitlebarDescriptorViewModel, because the cast has no type
        /// check.
        /// </summary>
        private void OnLeftButtonClicked(object item, MNRect rect)
        {
            ((TitlebarDescriptorViewModel)BindingContext).OnLeftIconCommand(rect);
        }

        private void OnRightButtonClicked(object item, MNRect rect)
        {
            ((TitlebarDescriptorViewModel)BindingContext).OnRightIconCommand(rect);
        }

        private void OnPaintingClose(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;
            canvas.Clear(SKColors.Transparent);

            float scale = UIHelper.GetDensity();
            SKPaint closePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = AldeLin.Utils.UI.ColorHelper.GetXColor(NewColorArea.TitleToolbarForeground).ToSKColor(),
                StrokeWidth = 4 * scale
            };

            // Half the clip height is used as both centre coordinates. Each diagonal stroke runs
            // 11 scaled units either side of that point, so at density 2 it spans from centre
            // minus 22 to centre plus 22.
            float _SizeScale = surface.Canvas.LocalClipBounds.Height / 2;
            var _Header_CloseFirstPoint = new SKPath();
            _Header_CloseFirstPoint.MoveTo(_SizeScale - 11 * scale, _SizeScale - 11 * scale);
            _Header_CloseFirstPoint.LineTo(_SizeScale + 11 * scale, _SizeScale + 11 * scale);

            _Header_CloseFirstPoint.MoveTo(_SizeScale - 11 * scale, _SizeScale + 11 * scale);
            _Header_CloseFirstPoint.LineTo(_SizeScale + 11 * scale, _SizeScale - 11 * scale);

            canvas.DrawPath(_Header_CloseFirstPoint, closePaint);
        }

        /// <summary>
        /// Only the two largest sizes enlarge the header. Every other value, including unknown
        /// ones, maps to 1.
        /// </summary>
        private double GetScaleFromFont(AldeLin.Style.FontSize size)
        {
            switch(size)
            {
                case AldeLin.Style.FontSize.ExtraSmall:
                case AldeLin.Style.FontSize.Small:
                case AldeLin.Style.FontSize.Normal:
                case AldeLin.Style.FontSize.Large:
                case AldeLin.Style.FontSize.VeryLarge:
                    return 1;
                case AldeLin.Style.FontSize.ExtraLarge:
                    return 1.15;
                case AldeLin.Style.FontSize.TripleLarge:
                    return 1.3;
                default:
                    return 1;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                if (BindingContext is TitlebarDescriptorViewModel)
                {
                    TitlebarDescriptorViewModel vm = (TitlebarDescriptorViewModel)BindingContext;
                    var scaleFontComplete = 1d;
                    // Font scaling needs both styles. For example, ExtraLarge on the first line
                    // and TripleLarge on the second multiply to 1.15 × 1.3 = 1.495.
                    if(vm.FirstLineStyle != null && vm.SecondLineStyle != null)
                    {
                        scaleFontComplete = GetScaleFromFont(vm.FirstLineStyle.Size);
                        scaleFontComplete *= GetScaleFromFont(vm.SecondLineStyle.Size);
                    }

                    // The Math.Max keeps the header from shrinking below its base. For example, a
                    // font change of 1.5 gives 1.35, and 50 × 1.35 × 1.495 = 100.9, which
                    // truncates to 100.
                    HeaderHeight = (int)(
                        _DefaultHeaderHeight * 
                        Math.Max(1, UIHelper.GetFontSizeChange() * 0.9) * 
                        scaleFontComplete
                    );
                    _Grid.HeightRequest = HeaderHeight;

                    // the icon buttons are named for what they do in this design (see the page controllers'
                    // title bar clicks): the modern design's logo goes home and its right icon opens the main menu,
                    // the classic design's logo opens the main menu and its right icon closes the page
                    // (prefixed with the control's own automation id, as the pages' title bar above a page's own has it)
                    if (_LeftButton.AutomationId == null)
                    {
                        _LeftButton.AutomationId = AutomationId + (ThemeManager.Instance.IsModernDesign ? "Home" : "MainMenu");
                        _RightButton.AutomationId = AutomationId + (ThemeManager.Instance.IsModernDesign ? "MainMenu" : "Close");
                    }
                }

                // This check is separate from the title bar check, so any view model implementing
                // the interface can trigger Destroy.
                if (BindingContext is AldeLin.Common.ViewModelController.IDestroyed)
                {
                    ((AldeLin.Common.ViewModelController.IDestroyed)BindingContext).Destroyed = Destroy;
                }
            }
        }

        /// <summary>
        /// Padding is applied only when a caller invokes this method; binding does not update it.
        /// </summary>
        public void UpdateHeaderPadding()
        {
            _Grid.Padding = HeaderPadding;
        }

        public void Destroy()
        {
            // Unhooking the click handlers first means the handlers cannot run once the binding
            // context has been cleared.
            _LeftButton.Clicked -= OnLeftButtonClicked;
            _RightButton.Clicked -= OnRightButtonClicked;

            BindingContext = null;
            Content = null;
        }
    }
}
