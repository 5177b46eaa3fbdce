/*
 * Builds a modal popup's visual tree in code rather than XAML: a margined root view holds a dialog
 * grid (title bar, content area, button bar) with a tinted overlay stacked in the same cell. Most
 * bindings use paths on the binding context the root inherits. The title font bindings instead
 * read through _ModalView's BindingContext. Converters and templates are fetched by key, first
 * from the page's own resources and then from the application's. The content area is registered
 * under "_PopupTemplateContent" in a name scope on the root, so it can be looked up by that name.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.Modal
{
    public partial class ModalDialog : Rg.Plugins.Popup.Pages.PopupPage, ICloseableDialog
    {
        /// <summary>
        /// Page-level resources win over application-level ones with the same key. The fallback
        /// uses the application dictionary's indexer, so a key found in neither place throws
        /// instead of returning null.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns the root ContentView; the caller decides where it is placed and what binding
        /// context it inherits.
        /// </summary>
        private View LoadPopupTemplate()
        {
            var root = new ContentView();
            var popupTemplateContent = new ContentControl();

            // The name scope is attached to the root, so the name registered below resolves only
            // within this tree.
            var nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);
            ((INameScope)nameScope).RegisterName("_PopupTemplateContent", popupTemplateContent);
            // StyleId is filled with the same name only when nothing has set it already.
            if (popupTemplateContent.StyleId == null)
                popupTemplateContent.StyleId = "_PopupTemplateContent";

            // Row and column 0 take effect only if the root's parent is a Grid. Width and height
            // follow the context's MaxWidth and MaxHeight.
            Grid.SetRow(root, 0);
            Grid.SetColumn(root, 0);
            root.Margin = new Thickness(10);
            root.SetBinding(VisualElement.WidthRequestProperty, new Binding("MaxWidth"));
            root.SetBinding(VisualElement.HeightRequestProperty, new Binding("MaxHeight"));
            root.HorizontalOptions = LayoutOptions.Center;

            // Both dialogGrid and overlay use the default cell (0,0); the overlay is added later,
            // so it is drawn on top of the dialog.
            var outerGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

            var dialogGrid = new Grid();
            dialogGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("BackgroundColor", converter: (IValueConverter)GetTemplateResource("MNColorToColorConverter")));
            dialogGrid.RowSpacing = 0;
            dialogGrid.ColumnSpacing = 0;
            // Three rows: 40 units for the title, the star row takes all remaining height for the
            // content, and the auto row fits the button bar.
            dialogGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            dialogGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            dialogGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleBar = new Grid();
            Grid.SetRow(titleBar, 0);
            titleBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTitleBarVisible"));
            titleBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            titleBar.MinimumWidthRequest = 350;
            titleBar.HeightRequest = 50;
            // Binding to "." hands the whole context to ColorConverter, with
            // "TitleToolbarBackground" as the parameter; the button bar uses the same pair further
            // down.
            titleBar.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".", converter: (IValueConverter)GetTemplateResource("ColorConverter"), converterParameter: "TitleToolbarBackground"));
            // The 50-unit first column holds the 45×45 icon, and the star column holds the title.
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var titleIcon = new Image();
            Grid.SetColumn(titleIcon, 0);
            titleIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTitleIconVisible"));
            titleIcon.SetBinding(Image.SourceProperty,
                new Binding("TitleIconPath", converter: (IValueConverter)GetTemplateResource("PageImageConverter")));
            titleIcon.WidthRequest = 45;
            titleIcon.HeightRequest = 45;
            titleIcon.VerticalOptions = LayoutOptions.Start;
            titleBar.Children.Add(titleIcon);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            // The 50-unit right margin matches the icon column, so the centred title sits in the
            // middle of the whole bar.
            titleLabel.Margin = new Thickness(0, 0, 50, 0);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // These three bindings name _ModalView as their source, so they ignore the label's
            // inherited context and read TitleFontStyle from that view's BindingContext.
            titleLabel.SetBinding(Label.FontAttributesProperty,
                new Binding("BindingContext.TitleFontStyle.FontFormat",
                    converter: (IValueConverter)GetTemplateResource("FontAttributesConverter"),
                    source: _ModalView));
            titleLabel.SetBinding(Label.FontSizeProperty,
                new Binding("BindingContext.TitleFontStyle.Size",
                    converter: (IValueConverter)GetTemplateResource("FontSizeConverter"),
                    source: _ModalView));
            titleLabel.SetBinding(Label.TextColorProperty,
                new Binding("BindingContext.TitleFontStyle.TextColor",
                    converter: (IValueConverter)GetTemplateResource("MNColorToColorConverter"),
                    source: _ModalView));
            titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleBar.Children.Add(titleLabel);

            dialogGrid.Children.Add(titleBar);

            Grid.SetRow(popupTemplateContent, 1);
            // The content area's own context becomes the context's Content value, which the
            // ModalContentSelector template then renders.
            popupTemplateContent.SetBinding(BindableObject.BindingContextProperty, new Binding("Content"));
            popupTemplateContent.ContentTemplate = (DataTemplate)GetTemplateResource("ModalContentSelector");
            dialogGrid.Children.Add(popupTemplateContent);

            // Visibility sits on this host rather than on the bar itself; when it is hidden, the
            // auto row shrinks to nothing.
            var buttonBarHost = new ContentView();
            Grid.SetRow(buttonBarHost, 2);
            buttonBarHost.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsButtonBarVisible"));

            var buttonBar = new ContentControl();
            Grid.SetRow(buttonBar, 2);
            // The bar's content is the whole context, and the ModalButtonsSelector template
            // chooses the buttons to show.
            buttonBar.SetBinding(ContentView.ContentProperty, new Binding("."));
            buttonBar.ContentTemplate = (DataTemplate)GetTemplateResource("ModalButtonsSelector");
            buttonBar.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".", converter: (IValueConverter)GetTemplateResource("ColorConverter"), converterParameter: "TitleToolbarBackground"));
            buttonBar.Padding = new Thickness(0, 5, 0, 5);
            buttonBarHost.Content = buttonBar;

            dialogGrid.Children.Add(buttonBarHost);
            outerGrid.Children.Add(dialogGrid);

            var overlay = new Grid();
            Grid.SetRow(overlay, 0);
            Grid.SetColumn(overlay, 0);
            // Black at roughly half opacity. The overlay is centred and sized by the same MaxWidth
            // and MaxHeight as the root.
            overlay.BackgroundColor = new Color(0, 0, 0, 0.49803921580314636);
            overlay.HorizontalOptions = LayoutOptions.Center;
            overlay.VerticalOptions = LayoutOptions.Center;
            overlay.SetBinding(VisualElement.WidthRequestProperty, new Binding("MaxWidth"));
            overlay.SetBinding(VisualElement.HeightRequestProperty, new Binding("MaxHeight"));
            // Visibility comes from IsTopMost run through BoolToOppositConverter.
            overlay.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsTopMost", converter: (IValueConverter)GetTemplateResource("BoolToOppositConverter")));
            overlay.RowSpacing = 0;
            overlay.ColumnSpacing = 0;
            outerGrid.Children.Add(overlay);

            root.Content = outerGrid;
            return root;
        }
    }
}
