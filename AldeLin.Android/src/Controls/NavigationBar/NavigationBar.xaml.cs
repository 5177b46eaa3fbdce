/*
 * Shows a row of toolbar items bound to a NavigationBarViewModel and slides a panel open or
 * closed. Each binding context or size change recomputes an equal per-item width from the items
 * control's width and raises change notification so bindings pick it up. A new binding context is
 * also passed this view through Init. Clicks forward the item to the view model's command.
 */
using System;
using AldeLin.Common.ViewModelController;
using AldeLin.ViewModelController;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls.NavigationBar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationBar : ContentView, INavigationBarView
    {
        private int _ItemWidth;
        
        public int ItemWidth
        {
            get => _ItemWidth;
            set
            {
                _ItemWidth = value;
                OnPropertyChanged(nameof(ItemWidth));
            }
        }

        public NavigationBar()
        {
            InitializeComponent();

            SizeChanged += CustomToolbar_SizeChanged;
            BindingContextChanged += CustomToolbar_BindingContextChanged;
        }

        private NavigationBarViewModel ViewModel => (NavigationBarViewModel)BindingContext;

        public bool IsUIReady => throw new NotSupportedException();

        private void CustomToolbar_BindingContextChanged(object sender, EventArgs e)
        {
            ReCalculateItemWidth();
            ViewModel.Init(this);
        }

        private void CustomToolbar_SizeChanged(object sender, EventArgs e)
        {
            ReCalculateItemWidth();
        }

        private void ReCalculateItemWidth()
        {
            if (ViewModel.Items != null)
            {
                // The cast truncates, so a 400-wide control with 3 items gives each item 133.
                var width = _ItemsControl.Width;
                ItemWidth = (int)(width / ViewModel.Items.Count);
            }
        }

        private void CustomButton_Clicked(MNMenuItem item, MNRect rect)
        {
            ViewModel.ToolbarCommand.Execute(item);
        }

        public void ShowHidePanel(bool show)
        {
            if (show)
            {
                MyControl.IsVisible = true;
            }

            // Animates the height from 0 to 50 when showing, or from 50 to 0 when hiding, over 500
            // ms. The panel is made visible first so the growth can be seen.
            new Animation(OnAnimationCallback, show ? 0 : 50, show ? 50 : 0).
                Commit(MyControl, "Height", length: 500, easing: Easing.CubicIn, finished: AnimationFinished);
        }

        private void OnAnimationCallback(double x)
        {
            // NaN steps are skipped so the height keeps its last value.
            if (!double.IsNaN(x))
            {
                MyControl.HeightRequest = x;
            }
        }

        private void AnimationFinished(double d, bool b)
        {
            // A panel that ended at height zero is hidden after a hide animation.
            MyControl.IsVisible = MyControl.HeightRequest != 0;
        }

        public void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
        }

        public bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return false;
        }

        public void Destroy()
        {
            // Handlers are detached before BindingContext is cleared, since clearing it raises
            // BindingContextChanged and the handler would then read a null view model.
            SizeChanged -= CustomToolbar_SizeChanged;
            BindingContextChanged -= CustomToolbar_BindingContextChanged;
            _ItemsControl.Destroy();
            BindingContext = null;
            this.Content = null;
        }
    }
}
