/*
 * Builds the button row of the modal dialog as one of two static templates: one centered button,
 * or two buttons meeting at the middle. CreatePopupButton makes each button and binds it to the
 * row's binding context: "ButtonCommand" as the command, "Enabled" for enablement, and a button
 * path ("Button1" or "Button3") for both parameter and text.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace AldeLin.Utils.Modal
{
    public partial class ModalDialog : PopupPage, ICloseableDialog
    {
        private static readonly DataTemplate OneButtonTemplate = new DataTemplate(() => new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                CreatePopupButton(0, "Button1", LayoutOptions.Center, new Thickness(0, 0, 5, 0))
            }
        });

        /// <summary>
        /// Two equal star columns split the width 50/50; End and Start alignment plus 5-unit
        /// margins leave a 10-unit gap at the center.
        /// </summary>
        private static readonly DataTemplate TwoButtonsTemplate = new DataTemplate(() => new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
            },
            Children =
            {
                CreatePopupButton(0, "Button1", LayoutOptions.End, new Thickness(0, 0, 5, 0)),
                CreatePopupButton(1, "Button3", LayoutOptions.Start, new Thickness(5, 0, 0, 0))
            }
        });

        private static Button CreatePopupButton(int column, string buttonPath, LayoutOptions horizontalOptions, Thickness margin)
        {
            var button = new Button();
            Grid.SetColumn(button, column);
            // All buttons share one command, so the bound CommandParameter tells it which button
            // was pressed.
            button.SetBinding(Button.CommandProperty, "ButtonCommand");
            button.SetBinding(Button.CommandParameterProperty, buttonPath);
            button.SetBinding(VisualElement.IsEnabledProperty, "Enabled");
            button.SetBinding(Button.TextProperty, buttonPath + ".Text");
            button.HorizontalOptions = horizontalOptions;
            button.Margin = margin;
            // The "Button_Popup" entry must be in the application resources whenever a template
            // creates a button.
            button.Style = (Xamarin.Forms.Style)Application.Current.Resources["Button_Popup"];
            return button;
        }
    }
}
