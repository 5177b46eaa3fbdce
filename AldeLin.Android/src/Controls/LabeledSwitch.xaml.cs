using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AldeLin.Utils;
using AldeLin.Utils.UI;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabeledSwitch : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title", typeof(string), typeof(LabeledSwitch), null);
        
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            "IsChecked", typeof(bool), typeof(LabeledSwitch), null);
        
        public static readonly BindableProperty IsSwitchEnabledProperty = BindableProperty.Create(
            "IsSwitchEnabled", typeof(bool), typeof(LabeledSwitch), null);
        
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor", typeof(Color), typeof(LabeledSwitch), Color.Black);
        
        public static readonly BindableProperty SwitchColorProperty = BindableProperty.Create(
            "SwitchColor", typeof(Color), typeof(LabeledSwitch), ColorHelper.GetXColor(NewColorArea.HighlightBackground)
        );

        private bool _SwitchReady = false;
        
        public string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }

        public bool IsChecked
        {
            set { SetValue(IsCheckedProperty, value); }
            get { return (bool)GetValue(IsCheckedProperty); }
        }

        public bool IsSwitchEnabled
        {
            set { SetValue(IsSwitchEnabledProperty, value); }
            get { return (bool)GetValue(IsSwitchEnabledProperty); }
        }

        public Color TextColor
        {
            set { SetValue(TextColorProperty, value); }
            get { return (Color)GetValue(TextColorProperty); }
        }
        
        public Color SwitchColor
        {
            set { SetValue(SwitchColorProperty, value); }
            get { return (Color)GetValue(SwitchColorProperty); }
        }

        public LabeledSwitch()
        {
            InitializeComponent();
            // Set after InitializeComponent so the bound inner Switch starts enabled and OnTapped
            // accepts taps.
            IsSwitchEnabled = true;
        }
        
        //invert is checked when clicked, 
        //the gesture recognizer is reset within the cell if this is done through the switch itself due to IsHitTestVisible=false
        private void OnTapped(object sender, EventArgs e)
        {
            // Taps land here because the StackLayout is input transparent.
            if (IsSwitchEnabled)
            {
                // The inner Switch follows through the TwoWay binding and raises its own Toggled,
                // so a tap reaches subscribers by the same path as a direct toggle.
                IsChecked = ! IsChecked;
            }
        }
        
        //use custom event because switch from custom control uses too light theming for Android
        public event EventHandler<ToggledEventArgs> Toggled;
        /// <summary>
        /// The sender passed on is the inner Switch, not this LabeledSwitch, so handlers should
        /// read the new value from the event args.
        /// </summary>
        private void OnToggled(object sender, ToggledEventArgs e)
        {
            //required because binding context is not reset in switch toggled event
            //causes switch to fire with old isChecked prop if plugin control is first view in cell
            if (_SwitchReady && BindingContext != null && Toggled != null)
            {
                Toggled(sender, e);
            }
        }

        /// <summary>
        /// The flag is never cleared, so after the first binding context change every later toggle
        /// is forwarded, including ones caused by a rebind.
        /// </summary>
        private void OnSwitchBindingContextChanged(object sender, EventArgs e)
        {
            //causes switch to be unable to fire on cell initial load, delayed until view is shown in most cases
            _SwitchReady = true;
        }
    }
    
    public class PasswordEntry : Entry
    {
        public PasswordEntry()
        {

        }
    }
}
