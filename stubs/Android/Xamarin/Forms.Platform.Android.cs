// Stand-in for Xamarin.Forms.Platform.Android (the Android half of Xamarin.Forms, lib/MonoAndroid only): Forms.Init,
// which fills Xamarin.Forms' Device.PlatformServices, Device.Info and the ISystemResourcesProvider so that the real
// Xamarin.Forms pages, bindings and commands run on net10.0 with no renderer; the renderer bases that the app's
// renderers derive from (each holds its Forms element and an Android control that follows it); the color and
// layout extensions. FormsApplication keeps the shown page reachable and prints what it shows as text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(global::Android.Content.Res.Resources.System.Configuration.SmallestScreenWidthDp >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using EditText = global::Android.Widget.EditText;
    using FrameLayout = global::Android.Widget.FrameLayout;
    using SeekBar = global::Android.Widget.SeekBar;
    using AView = global::Android.Views.View;

    public class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !global::Android.App.ActivityHost.IsUiThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, where Xamarin.Forms reads the device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => global::Android.App.ActivityHost.Post(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>The sizes of Xamarin.Forms' Android platform, in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Always Color.Default here, where Xamarin.Forms looks the name up among Android's color
        /// resources.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Xamarin.Forms returns the app's isolated storage here; this stub throws.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Isolated storage is not used by this application");

        public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => global::Android.App.ActivityHost.Shutdown();

        /// <summary>No native views measure here: a request of the element's own WidthRequest/HeightRequest (or none).</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));

        sealed class HostTicker : Ticker
        {
            Timer timer;
            /// <summary>
            /// Signals every 16 ms from a thread-pool timer, posted to the host's UI loop, rather
            /// than on each display frame as Xamarin.Forms' Android ticker does.
            /// </summary>
            protected override void EnableTimer() => timer = new Timer(_ => global::Android.App.ActivityHost.Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    public class AndroidDeviceInfo : DeviceInfo
    {
        static global::Android.Util.DisplayMetrics M => global::Android.Content.Res.Resources.System.DisplayMetrics;
        public override Size PixelScreenSize => new Size(M.WidthPixels, M.HeightPixels);
        public override Size ScaledScreenSize => new Size(M.WidthPixels / M.Density, M.HeightPixels / M.Density);
        public override double ScalingFactor => M.Density;
    }

    /// <summary>The platform's styles and fonts that Device.Styles and named sizes look up.</summary>
    public class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                dictionary[key] = new Style(typeof(Label));
            return dictionary;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self == Color.Default)
                return global::Android.Graphics.Color.Black;
            return new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
        }

        public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor) => self == Color.Default ? defaultColor.ToAndroid() : self.ToAndroid();

        public static Color ToColor(this global::Android.Graphics.Color color) => Color.FromRgba(color.R, color.G, color.B, color.A);
    }

    public static class ContextExtensions
    {
        public static double FromPixels(this Context self, double pixels) => pixels / self.Resources.DisplayMetrics.Density;
        public static float ToPixels(this Context self, double dp) => (float)(dp * self.Resources.DisplayMetrics.Density);
    }

    public static class LayoutExtensions
    {
        /// <summary>The Forms view hosted in an Android view (its renderer's container).</summary>
        public static AView ToView(this View view) => new FormsViewContainer(Forms.Context ?? global::Android.App.Application.Context, view);

        /// <summary>Adds an Android view to a Forms layout's children (wrapped in a Forms view).</summary>
        public static void Add(this IList<View> children, AView view) => children.Add(view.ToView());

        public static View ToView(this AView view) => new NativeViewWrapper(view);
    }

    /// <summary>A Forms view that holds an Android view.</summary>
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView) { NativeView = nativeView; }
        public AView NativeView { get; }
    }

    /// <summary>The Android side of a hosted Forms view: it keeps the view reachable.</summary>
    public class FormsViewContainer : FrameLayout
    {
        public FormsViewContainer(Context context, View element) : base(context) { Element = element; }
        public View Element { get; }
        public override string Describe() => base.Describe() + " " + Element?.GetType().Name;
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>
    /// A renderer: SetElement attaches the Forms element; the derived renderer creates its Android control in
    /// OnElementChanged (SetNativeControl) and follows the element's property changes in OnElementPropertyChanged.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : FrameLayout, IVisualElementRenderer
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        protected IElementController ElementController => Element;
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            TView old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // Xamarin.Forms' ViewRenderer leaves creating the control to the derived renderer, and
            // its CreateNativeControl returns null by default. Here the base creates one the first
            // time an element arrives, through the TNativeView(Context) constructor.
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }

        protected virtual TNativeView CreateNativeControl() => (TNativeView)Activator.CreateInstance(typeof(TNativeView), Context);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    /// <summary>A Switch element's renderer: the Android Switch follows IsToggled.</summary>
    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.Switch CreateNativeControl() => new global::Android.Widget.Switch(Context)
        {
            ThumbDrawable = new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.White),
            TrackDrawable = new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.Gray),
        };

        /// <summary>
        /// Only the element drives the control. No checked-change listener writes a user's toggle
        /// back to IsToggled, as Xamarin.Forms' SwitchRenderer does.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Checked = e.NewElement.IsToggled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Switch.IsToggledProperty.PropertyName)
                Control.Checked = Element.IsToggled;
        }
    }

    /// <summary>A Picker element's renderer: an EditText showing the selected item; a click opens the choice.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        /// <summary>
        /// No click handler is attached, so a click opens nothing, unlike Xamarin.Forms, where a
        /// click opens a dialog listing the items.
        /// </summary>
        protected override EditText CreateNativeControl() => new FormsEditText(Context) { Focusable = false, Clickable = true };

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdatePicker();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName)
                UpdatePicker();
        }

        void UpdatePicker()
        {
            Control.Hint = Element.Title;
            Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : null;
        }
    }

    /// <summary>A Slider element's renderer: a SeekBar of 1000 steps between Minimum and Maximum.</summary>
    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        public SliderRenderer(Context context) : base(context) { }

        protected override SeekBar CreateNativeControl() => new SeekBar(Context) { Max = 1000 };

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateValue();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Slider.ValueProperty.PropertyName)
                UpdateValue();
        }

        void UpdateValue()
        {
            double range = Element.Maximum - Element.Minimum;
            // For example, Minimum 0, Maximum 10 and Value 2.5 give Progress 250. Only this
            // direction is kept: Xamarin.Forms' SliderRenderer also writes the user's progress
            // back to Value, and no listener does that here.
            Control.Progress = range <= 0 ? 0 : (int)((Element.Value - Element.Minimum) / range * 1000);
        }
    }

    /// <summary>A TimePicker element's renderer: an EditText showing the time; a click opens the dialog that
    /// CreateTimePickerDialog makes.</summary>
    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>, global::Android.App.TimePickerDialog.IOnTimeSetListener
    {
        global::Android.App.TimePickerDialog dialog;

        public TimePickerRenderer(Context context) : base(context) { }

        protected override EditText CreateNativeControl()
        {
            var text = new FormsEditText(Context) { Focusable = false, Clickable = true };
            text.Click += (s, e) => ShowDialog();
            return text;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateTime();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName)
                UpdateTime();
        }

        void UpdateTime() => Control.Text = DateTime.Today.Add(Element.Time).ToString(Element.Format ?? "t");

        /// <summary>The dialog the user picks the time in (shown on a click).</summary>
        public global::Android.App.TimePickerDialog Dialog => dialog;

        void ShowDialog()
        {
            dialog = CreateTimePickerDialog(Element.Time.Hours, Element.Time.Minutes);
            dialog.Show();
        }

        /// <summary>
        /// Always a 24-hour dialog here, where Xamarin.Forms picks 24-hour from the Format or the
        /// device setting.
        /// </summary>
        protected virtual global::Android.App.TimePickerDialog CreateTimePickerDialog(int hours, int minutes) =>
            new global::Android.App.TimePickerDialog(Context, this, hours, minutes, true);

        void global::Android.App.TimePickerDialog.IOnTimeSetListener.OnTimeSet(global::Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            ElementController.SetValueFromRenderer(TimePicker.TimeProperty, new TimeSpan(hourOfDay, minute, 0));
            Control.ClearFocus();
            dialog = null;
        }
    }

    /// <summary>An Editor element's renderer: an EditText that follows Text (and writes the user's text back).</summary>
    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override FormsEditText CreateNativeControl()
        {
            var text = new FormsEditText(Context);
            text.AfterTextChanged += (s, e) =>
            {
                if (Element != null && Element.Text != text.Text)
                    ElementController.SetValueFromRenderer(Editor.TextProperty, text.Text);
            };
            return text;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName && Control.Text != Element.Text)
                Control.Text = Element.Text;
        }
    }
}
