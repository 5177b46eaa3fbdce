/*
 * Builds the popup's row of three buttons as a DataTemplate, so the buttons are created against a
 * bound item rather than as fixed controls. CreateButtonsTemplate lays out a three-column grid and
 * fills it through CreateTemplateButton, which binds each button to the item's ButtonCommand, its
 * Enabled flag and its own Button1–Button3 entry, styled by FindButtonPopupStyle.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Rg.Popup.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using AldeLin.Resources;
using Xamarin.Essentials;
using AldeLin.Utils.Modal;

namespace AldeLin.Utils.Modal
{
    public partial class ModalDialog : PopupPage, ICloseableDialog
    {
        private DataTemplate CreateButtonsTemplate()
        {
            // The factory runs each time the template is instantiated, so each use gets a fresh
            // grid and buttons.
            return new DataTemplate(() =>
            {
                var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                // Equal star weights split the width into thirds; only the ratio between the
                // values matters.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33.33, GridUnitType.Star) });

                var button1 = CreateTemplateButton("Button1", 0);
                button1.Margin = new Thickness(10, 0, 5, 0);
                // End here and Start on the third button pull the outer buttons toward the middle
                // one.
                button1.HorizontalOptions = LayoutOptions.End;
                grid.Children.Add(button1);

                var button2 = CreateTemplateButton("Button2", 1);
                grid.Children.Add(button2);

                var button3 = CreateTemplateButton("Button3", 2);
                button3.Margin = new Thickness(5, 0, 10, 0);
                button3.HorizontalOptions = LayoutOptions.Start;
                grid.Children.Add(button3);

                return grid;
            });
        }

        private Button CreateTemplateButton(string buttonPath, int column)
        {
            var button = new Button { Style = FindButtonPopupStyle() };
            Grid.SetColumn(button, column);
            button.SetBinding(Button.CommandProperty, "ButtonCommand");
            // Passes the bound Button1–Button3 object itself to ButtonCommand, so one command can
            // tell which button fired.
            button.SetBinding(Button.CommandParameterProperty, buttonPath);
            button.SetBinding(VisualElement.IsEnabledProperty, "Enabled");
            button.SetBinding(Button.TextProperty, buttonPath + ".Text");
            return button;
        }

        private Xamarin.Forms.Style FindButtonPopupStyle()
        {
            object style;
            // Page resources win over application resources; if neither has the key, the null
            // result leaves the button unstyled.
            if (Resources != null && Resources.TryGetValue("Button_Popup", out style))
                return style as Xamarin.Forms.Style;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue("Button_Popup", out style))
                return style as Xamarin.Forms.Style;
            return null;
        }
    }
}
