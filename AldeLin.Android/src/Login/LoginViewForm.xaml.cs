/*
 * Builds the login page's visual tree in code: a header, a centred bordered scroll area holding
 * the configuration selector, the user name row, a details toggle with disabled detail fields, the
 * login and about buttons, and a progress overlay stacked above it all in the root grid. Static
 * helpers build the repeated label and entry cells and the colour bindings. Most colours, texts
 * and visibilities are bindings resolved against the page's binding context.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using AldeLin.ViewModelController;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using AldeLin.Controls;
using AldeLin.Resources;
using TouchTracking.Forms;
using Mobile.ViewExtension;

namespace AldeLin.Login
{
    public partial class LoginViewForm : ContentPage
    {
        /// <summary>
        /// Builds the page in code. The whole visual tree binds against the page's binding context,
        /// so colours and texts only appear once that context exposes LoginConfiguration and the
        /// other bound members.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.MergedDictionaries.Add(new MyResourceDictionary());
            var colorConverter = (IValueConverter)resources["ColorConverter"];

            var borderStyle = new Xamarin.Forms.Style(typeof(ContentView));
            object borderBackground;
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    borderBackground = ColorBinding(colorConverter, "WindowBackground");
                    break;
                case TargetIdiom.Tablet:
                    borderBackground = ColorBinding(colorConverter, "DialogBorder");
                    break;
                default:
                    borderBackground = Color.Default;
                    break;
            }
            borderStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = borderBackground });
            borderStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(1, 1, 1, 1) });
            resources.Add("BorderStyle_1_Border_Tablet", borderStyle);

            var entryStyle = new Xamarin.Forms.Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = ColorBinding(colorConverter, "CardDisabledCaption") });
            resources.Add(entryStyle);

            var contentGrid = new Grid();
            contentGrid.SetBinding(VisualElement.BackgroundColorProperty, ColorBinding(colorConverter, "WindowBackground"));
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            _Header = new HeaderControl();
            Grid.SetRow(_Header, 0);
            _Header.SetBinding(BindableObject.BindingContextProperty, "TitlebarDescriptor");
            _Header.HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 60d : 50d;
            _Header.FontSize = Device.Idiom == TargetIdiom.Tablet ? 35d : 0d;
            contentGrid.Children.Add(_Header);

            var border = new ContentView
            {
                Style = borderStyle,
                WidthRequest = 650,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(border, 1);

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = new Thickness(10)
            };
            scrollView.SetBinding(VisualElement.BackgroundColorProperty, ColorBinding(colorConverter, "WindowBackground"));

            MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int row = 0; row < 6; row++)
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Configuration selector
            var configurationButton = new CustomButton
            {
                HeightRequest = 35,
                WidthRequest = 420,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(configurationButton, 0);
            Grid.SetColumnSpan(configurationButton, 2);
            configurationButton.SetBinding(VisualElement.BackgroundColorProperty, ColorBinding(colorConverter, "ButtonTitleBackground"));
            configurationButton.Clicked += OnShowLoginConfigurationClicked;
            configurationButton.SetValue(CustomButton.ColorAreaIndexProperty, 2);

            var configurationGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = 420,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            configurationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            configurationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });

            var configurationLabel = new Label
            {
                Margin = new Thickness(35, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            configurationLabel.SetBinding(Label.TextProperty, "LoginConfiguration.ConfigurationName");
            Grid.SetColumn(configurationLabel, 0);
            configurationLabel.SetBinding(Label.TextColorProperty, ColorBinding(colorConverter, "ButtonTitleForeground"));
            configurationGrid.Children.Add(configurationLabel);

            var arrowPanel = new StackLayout
            {
                HeightRequest = 35,
                Margin = new Thickness(11, 0, 0, 0)
            };
            Grid.SetColumn(arrowPanel, 1);
            _ConfigurationDownArrow = new SKCanvasView { HeightRequest = 35, WidthRequest = 35 };
            _ConfigurationDownArrow.PaintSurface += OnPaintingDown;
            arrowPanel.Children.Add(_ConfigurationDownArrow);
            configurationGrid.Children.Add(arrowPanel);

            configurationButton.CustomContent = configurationGrid;
            MainGrid.Children.Add(configurationButton);

            // User name
            var userNameLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(userNameLabel, 1);
            Grid.SetColumn(userNameLabel, 0);
            userNameLabel.SetBinding(Label.TextProperty, "UserNameOrIdLabel");
            userNameLabel.SetBinding(Label.TextColorProperty, ColorBinding(colorConverter, "WindowForeground"));
            userNameLabel.SetBinding(VisualElement.IsVisibleProperty, "IsUserNameVisible");
            MainGrid.Children.Add(userNameLabel);

            _LoginTextBox = CreateDetailEntry("UserNameOrId", 1, new Thickness(5, 3, 0, 3));
            _LoginTextBox.SetBinding(VisualElement.IsVisibleProperty, "IsUserNameVisible");
            MainGrid.Children.Add(_LoginTextBox);

            // Details toggle
            _DetailsButton = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 35,
                Margin = new Thickness(15, 0, 15, 0)
            };
            Grid.SetRow(_DetailsButton, 3);
            Grid.SetColumnSpan(_DetailsButton, 2);
            _DetailsButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _DetailsButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });

            var separatorPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(separatorPanel, 0);
            var separator = new BoxView
            {
                HeightRequest = 2,
                VerticalOptions = LayoutOptions.Center
            };
            separator.SetBinding(VisualElement.BackgroundColorProperty, ColorBinding(colorConverter, "ButtonTitleBackground"));
            separatorPanel.Children.Add(separator);
            _DetailsButton.Children.Add(separatorPanel);

            var detailsArrowPanel = new StackLayout
            {
                HeightRequest = 30,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(detailsArrowPanel, 1);
            _DetailsDown = new SKCanvasView { HeightRequest = 35, WidthRequest = 35 };
            _DetailsDown.PaintSurface += OnPaintingShowDetails;
            detailsArrowPanel.Children.Add(_DetailsDown);
            _DetailsUp = new SKCanvasView { IsVisible = false, HeightRequest = 35, WidthRequest = 35 };
            _DetailsUp.PaintSurface += OnPaintingHideDetails;
            detailsArrowPanel.Children.Add(_DetailsUp);
            _DetailsButton.Children.Add(detailsArrowPanel);

            MainGrid.Children.Add(_DetailsButton);

            // Details
            _Details = new StackLayout
            {
                IsVisible = true,
                IsClippedToBounds = true
            };
            Grid.SetRow(_Details, 4);
            Grid.SetColumnSpan(_Details, 2);

            var detailsGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int row = 0; row < 6; row++)
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var domainLabel = CreateDetailLabel("LOGIN_DOMAIN", 0, colorConverter);
            domainLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPasswordAndDomainVisible");
            detailsGrid.Children.Add(domainLabel);
            var domainEntry = CreateDetailEntry("LoginConfiguration.Domain", 0, new Thickness(5, 0, 0, 0));
            domainEntry.SetBinding(VisualElement.IsVisibleProperty, "IsPasswordAndDomainVisible");
            detailsGrid.Children.Add(domainEntry);

            detailsGrid.Children.Add(CreateDetailLabel("LOGIN_SSL", 1, colorConverter));
            var sslSwitch = new Switch
            {
                Margin = new Thickness(5, 3, 0, 3),
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(sslSwitch, 1);
            Grid.SetColumn(sslSwitch, 1);
            sslSwitch.SetBinding(Switch.IsToggledProperty, new Binding("LoginConfiguration.SSL", BindingMode.TwoWay));
            sslSwitch.SetBinding(Switch.OnColorProperty, ColorBinding(colorConverter, "ButtonTitleBackground"));
            detailsGrid.Children.Add(sslSwitch);

            detailsGrid.Children.Add(CreateDetailLabel("LOGIN_SERVER", 2, colorConverter));
            _Server = CreateDetailEntry("LoginConfiguration.Server", 2, new Thickness(5, 3, 0, 3));
            detailsGrid.Children.Add(_Server);

            detailsGrid.Children.Add(CreateDetailLabel("LOGIN_INSTANCE", 3, colorConverter));
            detailsGrid.Children.Add(CreateDetailEntry("LoginConfiguration.Instance", 3, new Thickness(5, 3, 0, 3)));

            detailsGrid.Children.Add(CreateDetailLabel("LOGIN_TENANT", 4, colorConverter));
            detailsGrid.Children.Add(CreateDetailEntry("LoginConfiguration.Tenant", 4, new Thickness(5, 3, 0, 3)));

            detailsGrid.Children.Add(CreateDetailLabel("LOGIN_COMPANY", 5, colorConverter));
            detailsGrid.Children.Add(CreateDetailEntry("LoginConfiguration.Company", 5, new Thickness(5, 3, 0, 3)));

            _Details.Children.Add(detailsGrid);
            MainGrid.Children.Add(_Details);

            // Buttons
            var buttonGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(buttonGrid, 5);
            Grid.SetColumnSpan(buttonGrid, 2);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            _LoginOnline = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Text = Translate("LOGIN_BUTTON"),
                Margin = new Thickness(0, 3, 0, 5)
            };
            Grid.SetColumnSpan(_LoginOnline, 2);
            _LoginOnline.SetBinding(VisualElement.BackgroundColorProperty, ColorBinding(colorConverter, "ButtonTitleBackground"));
            _LoginOnline.SetBinding(Button.TextColorProperty, ColorBinding(colorConverter, "ButtonTitleForeground"));
            _LoginOnline.SetBinding(Button.CommandProperty, "LoginButtonCommand");
            buttonGrid.Children.Add(_LoginOnline);

            var aboutButton = new CustomButton
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 50
            };
            Grid.SetColumn(aboutButton, 1);
            aboutButton.SetBinding(CustomButton.CommandProperty, "AboutButtonCommand");
            var aboutLabel = new Label
            {
                Text = "ⓘ",
                FontFamily = "Segoe UI Symbol",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(2, 0, 2, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            aboutLabel.SetBinding(Label.TextColorProperty, ColorBinding(colorConverter, "ButtonTitleBackground"));
            aboutButton.CustomContent = aboutLabel;
            buttonGrid.Children.Add(aboutButton);

            MainGrid.Children.Add(buttonGrid);

            scrollView.Content = MainGrid;
            border.Content = scrollView;
            contentGrid.Children.Add(border);

            var rootGrid = new Grid();
            rootGrid.Children.Add(contentGrid);

            _Progress = new ProgressControl();
            _Progress.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            _Progress.SetBinding(VisualElement.IsVisibleProperty, "IsProgressVisible");
            rootGrid.Children.Add(_Progress);

            Content = rootGrid;
        }

        private static Binding ColorBinding(IValueConverter converter, string colorName)
        {
            // Every colour binds to the profile object itself and lets the converter pick the
            // named colour, so changing profile re-evaluates all colours at once.
            return new Binding("LoginConfiguration", converter: converter, converterParameter: colorName);
        }

        /// <summary>
        /// Resolves a resource key through TranslateExtension, passing no service provider and
        /// casting the result to string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// The label text is translated once here rather than bound.
        /// </summary>
        private static Label CreateDetailLabel(string textKey, int row, IValueConverter converter)
        {
            var label = new Label
            {
                Text = Translate(textKey),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.SetBinding(Label.TextColorProperty, ColorBinding(converter, "WindowForeground"));
            return label;
        }

        private static Entry CreateDetailEntry(string path, int row, Thickness margin)
        {
            // Detail entries are always created disabled, so they only display profile values
            // despite the two-way binding.
            var entry = new Entry
            {
                Margin = margin,
                IsEnabled = false,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
            };
            Grid.SetRow(entry, row);
            // Column 1 is the star-width column beside the auto-width label column, in both
            // MainGrid and the details grid.
            Grid.SetColumn(entry, 1);
            // The path is relative to the binding context, so "LoginConfiguration.Server" shows
            // that configuration's Server value.
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            return entry;
        }
    }
}
