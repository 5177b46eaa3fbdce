// Stand-in for Sharpnado's tab items: TabItem knows whether it is the selected tab; UnderlinedTabItem shows
// its label, coloured and underlined with SelectedTabColor while selected, in UnselectedLabelColor otherwise.
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false,
                propertyChanged: (bindable, oldValue, newValue) => ((TabItem)bindable).OnSelectionChanged());

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        protected abstract void OnSelectionChanged();
    }

    public class UnderlinedTabItem : TabItem
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(UnderlinedTabItem), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) => ((UnderlinedTabItem)bindable)._Label.Text = (string)newValue);

        public static readonly BindableProperty LabelSizeProperty =
            BindableProperty.Create(nameof(LabelSize), typeof(double), typeof(UnderlinedTabItem), 14d,
                propertyChanged: (bindable, oldValue, newValue) => ((UnderlinedTabItem)bindable)._Label.FontSize = (double)newValue);

        public static readonly BindableProperty SelectedTabColorProperty =
            BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(UnderlinedTabItem), Color.Black,
                propertyChanged: (bindable, oldValue, newValue) => ((UnderlinedTabItem)bindable).OnSelectionChanged());

        public static readonly BindableProperty UnselectedLabelColorProperty =
            BindableProperty.Create(nameof(UnselectedLabelColor), typeof(Color), typeof(UnderlinedTabItem), Color.Gray,
                propertyChanged: (bindable, oldValue, newValue) => ((UnderlinedTabItem)bindable).OnSelectionChanged());

        private readonly Label _Label;
        private readonly BoxView _Underline;

        public UnderlinedTabItem()
        {
            _Label = new Label
            {
                FontSize = LabelSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            _Underline = new BoxView { HeightRequest = 3, VerticalOptions = LayoutOptions.End };
            Content = new Grid { Children = { _Label, _Underline } };
            OnSelectionChanged();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public double LabelSize
        {
            get { return (double)GetValue(LabelSizeProperty); }
            set { SetValue(LabelSizeProperty, value); }
        }

        public Color SelectedTabColor
        {
            get { return (Color)GetValue(SelectedTabColorProperty); }
            set { SetValue(SelectedTabColorProperty, value); }
        }

        public Color UnselectedLabelColor
        {
            get { return (Color)GetValue(UnselectedLabelColorProperty); }
            set { SetValue(UnselectedLabelColorProperty, value); }
        }

        protected override void OnSelectionChanged()
        {
            // Property defaults are applied before the constructor has built the label.
            if (_Label == null)
                return;
            _Label.TextColor = IsSelected ? SelectedTabColor : UnselectedLabelColor;
            _Underline.Color = SelectedTabColor;
            _Underline.IsVisible = IsSelected;
        }
    }
}
