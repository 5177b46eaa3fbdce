/*
 * Shows a label inside a scroll view and, when the label is wider than the visible area, scrolls
 * it sideways to the end, pauses, jumps back to the start and repeats. The control is active only
 * while it has a ScrollTextViewModel as binding context. Binding hooks that view model's
 * TextChanged and Destroyed callbacks to this control. StartMarquee and AnimationFinished call
 * each other in a loop, and _IsAnimationInProgress keeps a second loop from starting while one
 * runs. Destroy clears the enabled flag and drops the content.
 */
using System;
using AldeLin.Controls.ScrollText;
using AldeLin.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScrollingLabel
    {
        #region FontSize property

        /// <summary>
        /// The default size is 10, and each change is pushed straight onto the inner label by
        /// FontSizePropertyChanged.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize",
            typeof(double),
            typeof(ScrollingLabel),
            10.0,
            BindingMode.OneWay,
            propertyChanged: FontSizePropertyChanged);

        /// <summary>
        /// Reads and writes the inner label directly, not the value stored for FontSizeProperty.
        /// </summary>
        public double FontSize {
            get => _Label.FontSize;
            set => _Label.FontSize = value;
        }

        private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var MyControl = (ScrollingLabel)bindable;
            MyControl._Label.FontSize = (double)newValue;
        }

        #endregion

        #region FontAttributes property

        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes",
            typeof(FontAttributes),
            typeof(ScrollingLabel),
            FontAttributes.None,
            BindingMode.OneWay,
            propertyChanged: FontAttributesPropertyChanged);

        public FontAttributes FontAttributes {
            get => _Label.FontAttributes;
            set => _Label.FontAttributes = value;
        }

        private static void FontAttributesPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var MyControl = (ScrollingLabel)bindable;
            MyControl._Label.FontAttributes = (FontAttributes)newValue;
        }

        #endregion

        #region FontFamily property

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily",
            typeof(string),
            typeof(ScrollingLabel),
            "",
            BindingMode.OneWay,
            propertyChanged: FontFamilyPropertyChanged);

        public string FontFamily { get; set; }

        private static void FontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var MyControl = (ScrollingLabel)bindable;
            MyControl._Label.FontFamily = (string)newValue;
        }

        #endregion

        /// <summary>
        /// True only while a binding context is set; StartMarquee returns at once while it is
        /// false.
        /// </summary>
        private bool _Enabled;
        /// <summary>
        /// Lets only the first non-null binding context start a text-change pass immediately.
        /// </summary>
        private bool _FirstBinding = true;
        /// <summary>
        /// Set by StartMarquee and cleared only when a committed animation finishes, so at most one
        /// scroll loop runs at a time.
        /// </summary>
        private bool _IsAnimationInProgress;

        public ScrollingLabel() {
            InitializeComponent();

            _OverLay.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { })
            });
        }

        /// <summary>
        /// Runs when an animation completes (fromAnimation true) and from OnTextChanged (false).
        /// The false path leaves the in-progress flag set, so if a loop is already running, the
        /// StartMarquee call at the end returns early.
        /// </summary>
        private async void AnimationFinished(string animationId, bool fromAnimation) {
            // Wait for the string to stay at the end of the area for 2 seconds.
            await System.Threading.Tasks.Task.Delay(2000);

            // Scroll back to the beginning
            await _ScrollView.ScrollToAsync(0, 0, false);

            if (fromAnimation) _IsAnimationInProgress = false;

            StartMarquee();
        }

        internal async void StartMarquee() {
            if (!_Enabled || _IsAnimationInProgress) return;

            // Rounding keeps sub-pixel differences from starting a scroll: a label of 200.4 and a
            // view of 200.3 both round to 200, so nothing scrolls.
            if (Math.Round(_Label.Width) <= Math.Round(_ScrollView.Width)) return;

            _IsAnimationInProgress = true;
            string animationId = System.Guid.NewGuid().ToString();

            // Wait 2 seconds before starting the marquee effect
            await System.Threading.Tasks.Task.Delay(2000);

            // The animation is built on the main thread after the delay. The range and duration
            // come from the overflow width. With a 300-wide label in a 200-wide view, x runs from
            // 0 to 100 in 16 ms steps over 100 × 22 = 2200 ms.
            Device.BeginInvokeOnMainThread(() => {
                if (_ScrollView == null) return;

                bool stopped = false;

                var animation = new Animation(x =>
                    {
                        // Check if the string now fits in the visible area
                        if (_Label.Width <= _ScrollView.Width)
                        {
                            // The text fits again, for example after a text or font change. Ending
                            // the animation here hands control back to AnimationFinished, whose
                            // restart then stops at the width check.
                            if (!stopped)
                            {
                                stopped = true;
                                _ScrollView.AbortAnimation("Scroll");
                            }
                        }
                        else if (x > 0)
                        {
                            // Each tick jumps the view to x without its own animation, and the
                            // call is not awaited.
                            _ScrollView.ScrollToAsync(x, 0, false);
                        }
                    },
                    0, (_Label.Width - _ScrollView.Width));

                // Start the marquee effect
                animation.Commit(_ScrollView, "Scroll", 16,
                    (uint)((_Label.Width - _ScrollView.Width) * 22),
                    Easing.Linear,
                    (v, c) => AnimationFinished(animationId, true));
            });
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // A null context disables the marquee. Any non-null context is cast to
            // ScrollTextViewModel, so a context of another type throws.
            _Enabled = BindingContext != null;
            if (_Enabled) {
                var viewmodel = (ScrollTextViewModel)BindingContext;
                viewmodel.TextChanged = OnTextChanged;
                viewmodel.Destroyed = Destroy;

                if (viewmodel.FontStyle != null) {
                    // Font values from the view model overwrite the inner label's font settings on
                    // every binding change.
                    _Label.FontAttributes = Converters.FontAttributesConverter.Convert(viewmodel.FontStyle.FontFormat);
                    _Label.FontSize = Converters.FontSizeConverter.Convert(viewmodel.FontStyle.Size);
                }

                // Later binding changes only rewire the callbacks and fonts; the first one also
                // starts the scroll cycle.
                if (_FirstBinding) {
                    _FirstBinding = false;
                    Trace.LogDebug("ScrollingLabel::OnBindingContextChanged");
                    OnTextChanged();
                }
            }
        }

        void OnTextChanged() {
            string animationId = System.Guid.NewGuid().ToString();
            // Goes through AnimationFinished, so the first scroll comes after its 2-second pause
            // plus StartMarquee's own 2-second delay.
            AnimationFinished(animationId, false);
        }

        /// <summary>
        /// Also assigned as the view model's Destroyed callback. Clearing _Enabled keeps
        /// StartMarquee from starting new loops, and clearing Content detaches the label and scroll
        /// view.
        /// </summary>
        public void Destroy() {
            _Enabled = false;
            if (BindingContext != null) {
                ((ScrollTextViewModel)BindingContext).TextChanged = null; // Remove reference to avoid memory leak
            }

            BindingContext = null;
            Content = null;
        }
    }
}
