/*
 * A Xamarin.Forms view that places caller-supplied content under an overlay button, passes a bound
 * command and parameter on to that button, and flashes highlight colors when pressed. The static
 * property-changed callbacks copy non-null Command and CommandParameter values onto
 * _OverlayButton. Clicks raise Clicked with CommandParameter as the first argument. A press stores
 * the label's original text color in _LabelColor, and the press and release timers later restore
 * it. Destroy drops subscribers, binding context and content.
 */
using System;
using System.Diagnostics.Contracts;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("CustomContent")]
    public partial class CustomButton : ContentView
    {
        public event Action<object, MNRect> Clicked;

        #region Custom Properties

        /// <summary>
        /// Gets or sets the contents of CustomButton.
        /// </summary>
        public View CustomContent
        {
            // Reads and writes _ContentView.Content directly. Because of the ContentProperty
            // attribute, child elements written in XAML land here.
            get { return _ContentView.Content; }
            set { _ContentView.Content = value; }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(CustomButton),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.Default,
            propertyChanged: CommandPropertyChanged);

        private static void CommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null or non-ICommand value returns early, so the overlay button keeps whatever
            // command it had before.
            var command = newValue as ICommand;
            if (command == null)
                return;

            var control = bindable as CustomButton;
            if (control == null)
                return;

            control._OverlayButton.Command = command;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty
        = BindableProperty.Create(propertyName: "CommandParameter",
                          returnType: typeof(object),
                          declaringType: typeof(CustomButton),
                          defaultValue: null,
                          propertyChanged: CommandParameterPropertyChanged
                                 );

        private static void CommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value returns early, so the overlay button keeps its previous parameter.
            if (newValue == null)
                return;

            var parameter = newValue;

            var control = bindable as CustomButton;
            if (control == null)
                return;

            control._OverlayButton.CommandParameter = parameter;
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly BindableProperty ColorAreaIndexProperty = BindableProperty.Create(
           propertyName: "ColorAreaIndex",
           returnType: typeof(int),
           declaringType: typeof(CustomButton),
           defaultValue: 1,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: ColorAreaIndexPropertyChanged
       );
        /// <summary>
        /// Goes through ToString and int.Parse, so a new value of 3 becomes "3" and then 3 in
        /// _ColorAreaIndex.
        /// </summary>
        private static void ColorAreaIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomButton)bindable)._ColorAreaIndex = int.Parse(newValue.ToString());
        }

        public int ColorAreaIndex
        {
            get; set;
        }

        #endregion

        private int _ColorAreaIndex;
        private Color? _LabelColor;

        public CustomButton()
        {
            InitializeComponent();
            // Matches the bindable property's default of 1.
            _ColorAreaIndex = 1;
        }

        private Label GetButtonLabel()
        {            
            // A label is found only when the content is a Grid with exactly two children and the
            // second child is a Label. Any other layout gives null, and no text coloring takes
            // place.
            if (_ContentView.Content is Grid && ((Grid)_ContentView.Content).Children.Count == 2)
            {
                var labelControl = ((Grid)_ContentView.Content).Children[1];
                if (labelControl is Label)
                    return (Label)labelControl;
            }
            return null;
        }

        private void OnButton_Pressed(object sender, EventArgs e)
        {
            ChangeBackground(ColorHelper.GetXColor(NewColorArea.HighlightBackground));
            var label = GetButtonLabel();
            if (label != null)
            {
                // Captures the original color only once. A second press while the highlight is
                // showing would otherwise save the highlight color as the original.
                if(_LabelColor == null)
                    _LabelColor = label.TextColor;
                label.TextColor = ColorHelper.GetXColor(NewColorArea.HighlightForeground);
            }
            // Runs once after one second, because returning false stops the timer, and restores
            // the transparent background and the saved label color.
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                ChangeBackground(Color.Transparent);
                if (label != null)
                    label.TextColor = _LabelColor.Value;
                return false;
            });
        }

        private void OnButton_Released(object sender, EventArgs e)
        {
            // Restores after 100 ms. It looks the label up again and reads _LabelColor.Value,
            // which a press must already have set whenever a label exists.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
            {
                ChangeBackground(Color.Transparent);
                var label = GetButtonLabel();
                if (label != null)
                    label.TextColor = _LabelColor.Value;
                return false;
            });
        }

        private void ChangeBackground(Color color)
        {
            try
            {
                _Button.BackgroundColor = color;
            }
            catch (Exception)
            {

            }
        }

        private void OnButton_Clicked(object sender, EventArgs e)
        {
            // Handlers always receive a null MNRect.
            MNRect rect = null;
            Clicked?.Invoke(CommandParameter, rect);
        }

        public void Destroy()
        {

            // Clears the subscribers first, then the binding context, then the content, releasing
            // what this view references.
            Clicked = null;

            BindingContext = null;

            Content = null;
        }
    }
}
