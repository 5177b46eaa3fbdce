// Stand-in for Sharpnado's TabHostView: a Xamarin.Forms tab bar that lays its tab items out in equal columns,
// marks the one at SelectedIndex as selected, and selects a tab when it is tapped.
using Sharpnado.Presentation.Forms;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public class TabHostView : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((TabHostView)bindable).UpdateSelection());

        public static readonly BindableProperty ShadowTypeProperty =
            BindableProperty.Create(nameof(ShadowType), typeof(ShadowType), typeof(TabHostView), ShadowType.None);

        public TabHostView()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public ShadowType ShadowType
        {
            get { return (ShadowType)GetValue(ShadowTypeProperty); }
            set { SetValue(ShadowTypeProperty, value); }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is TabItem tabItem)
            {
                int index = Children.IndexOf(tabItem);
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                SetColumn(tabItem, index);
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedIndex = Children.IndexOf(tabItem);
                tabItem.GestureRecognizers.Add(tap);
                UpdateSelection();
            }
        }

        private void UpdateSelection()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is TabItem tabItem)
                    tabItem.IsSelected = i == SelectedIndex;
            }
        }
    }
}
