/*
 * Builds, in code, the button rows of a popup dialog: one template for a single centred button and
 * one for two buttons side by side. Every button binds its command, enabled state and text to the
 * binding context, and takes the "Button_Popup" style from the page's resources or, failing that,
 * the application's.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// The modal dialog.
    /// </summary>
    public partial class ModalDialog : PopupPage, ICloseableDialog
    {
        private DataTemplate CreateSingleButtonTemplate()
        {
            // The factory runs each time the template is inflated, so every row gets its own grid
            // and button.
            return new DataTemplate(() =>
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };

                var button = CreateDialogButton("Button1", LayoutOptions.Center, new Thickness(0, 0, 5, 0));
                Grid.SetColumn(button, 0);
                grid.Children.Add(button);

                return grid;
            });
        }

        private DataTemplate CreateDoubleButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                // Two equal star columns split the width in half. The first button hugs the end of
                // the left column and the second hugs the start of the right, so they meet in the
                // middle with 5 + 5 units between them.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

                var firstButton = CreateDialogButton("Button1", LayoutOptions.End, new Thickness(0, 0, 5, 0));
                Grid.SetColumn(firstButton, 0);
                grid.Children.Add(firstButton);

                var secondButton = CreateDialogButton("Button3", LayoutOptions.Start, new Thickness(5, 0, 0, 0));
                Grid.SetColumn(secondButton, 1);
                grid.Children.Add(secondButton);

                return grid;
            });
        }

        private Button CreateDialogButton(string buttonPath, LayoutOptions horizontalOptions, Thickness margin)
        {
            var button = new Button();
            button.SetBinding(Button.CommandProperty, "ButtonCommand");
            // The parameter is the object at the button's path, so one shared command learns which
            // button was pressed. Its text comes from that object's Text, e.g. "Button1.Text".
            button.SetBinding(Button.CommandParameterProperty, buttonPath);
            button.SetBinding(VisualElement.IsEnabledProperty, "Enabled");
            button.SetBinding(Button.TextProperty, buttonPath + ".Text");
            button.HorizontalOptions = horizontalOptions;
            button.Margin = margin;
            button.Style = FindPopupButtonStyle();
            return button;
        }

        private Xamarin.Forms.Style FindPopupButtonStyle()
        {
            // A match in the page's resources wins. If that entry is not a Style, the cast yields
            // null and the application's resources are never checked.
            if (Resources != null && Resources.TryGetValue("Button_Popup", out object style))
            {
                return style as Xamarin.Forms.Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("Button_Popup", out object appStyle))
            {
                return appStyle as Xamarin.Forms.Style;
            }

            return null;
        }
    }
}
