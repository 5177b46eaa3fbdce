/*
 * Handles the login page's own events. A touch effect on the details strip shows or hides the
 * connection details and swaps the arrows, the painting handlers draw those arrows and the
 * configuration drop-down arrow with SkiaSharp in theme colours, and the configuration button
 * passes its click to the view model's command.
 */
namespace AldeLin.Login
{
    using AldeLin.Controls;
    using AldeLin.Converter;
    using AldeLin.Utils;
    using AldeLin.ViewModelController;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using TouchTracking;
    using TouchTracking.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginViewForm : ContentPage
    {
        private HeaderControl _Header;
        private Grid MainGrid;
        private SKCanvasView _ConfigurationDownArrow;
        private Entry _LoginTextBox;
        private Grid _DetailsButton;
        private SKCanvasView _DetailsDown;
        private SKCanvasView _DetailsUp;
        private StackLayout _Details;
        private Entry _Server;
        private Button _LoginOnline;
        private ProgressControl _Progress;

        public LoginViewForm()
        {
            InitializeComponent();

            // The details strip opens and closes the connection details below it.
            var detailsTouch = new TouchEffect();
            detailsTouch.TouchAction += OnDetailsTouchAction;
            _DetailsButton.Effects.Add(detailsTouch);
        }

        /// <summary>
        /// Expects the binding context to be a LoginViewModel; the cast throws otherwise.
        /// </summary>
        private void OnShowLoginConfigurationClicked(object item, MNRect rect)
        {
            ((LoginViewModel)BindingContext).ShowLoginConfigsButtonCommand.Execute(null);
        }

        private void OnDetailsTouchAction(object sender, TouchActionEventArgs args)
        {
            // Only the release toggles, so one tap opens or closes the details once instead of
            // once per touch phase.
            if (args.Type != TouchActionType.Released)
                return;

            _Details.IsVisible = !_Details.IsVisible;
            // The arrows follow the new state: details shown means the up arrow.
            _DetailsDown.IsVisible = !_Details.IsVisible;
            _DetailsUp.IsVisible = _Details.IsVisible;
        }

        private void OnPaintingDown(object sender, SKPaintSurfaceEventArgs e)
        {
            DrawArrow(e, true, ColorConverter.GetColor("ButtonTitleForeground"));
        }

        private void OnPaintingShowDetails(object sender, SKPaintSurfaceEventArgs e)
        {
            DrawArrow(e, true, ColorConverter.GetColor("ButtonTitleBackground"));
        }

        private void OnPaintingHideDetails(object sender, SKPaintSurfaceEventArgs e)
        {
            DrawArrow(e, false, ColorConverter.GetColor("ButtonTitleBackground"));
        }

        /// <summary>
        /// A chevron in the middle of the canvas, pointing down or up.
        /// </summary>
        private static void DrawArrow(SKPaintSurfaceEventArgs e, bool down, Color color)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.Transparent);

            // Sizes are in device-independent units: at density 2 the stroke is 6 px and each arm
            // 14 px.
            float scale = UIHelper.GetDensity();
            var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = color.ToSKColor(),
                StrokeWidth = 3 * scale
            };

            float centerX = e.Info.Width / 2f;
            float centerY = e.Info.Height / 2f;
            float arm = 7 * scale;
            // The ends sit half an arm off center and the tip the other way. At center (50, 50)
            // with arm 14, down runs (36, 43) to (50, 57) to (64, 43).
            float tip = down ? arm / 2 : -arm / 2;

            var path = new SKPath();
            path.MoveTo(centerX - arm, centerY - tip);
            path.LineTo(centerX, centerY + tip);
            path.LineTo(centerX + arm, centerY - tip);
            canvas.DrawPath(path, paint);
        }
    }
}
