/*
 * Lays out a row of menu items at equal widths and slides a panel open or shut when the bound view
 * model raises ShownChanged. Setting the binding context subscribes to that event, and both a
 * context change and a size change recompute ItemWidth. Item clicks go to the view model's
 * RFIDIconCommand, and Destroy removes the handlers and clears the content.
 */
using System;
using System.Linq;

using AldeLin.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls.RFIDVisibilityBar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RFIDVisibilityBar : ContentView
    {
        private int _ItemWidth = 0;

        public int ItemWidth
        {
            set
            {
                _ItemWidth = value;
                // Raises the change notification so bindings pick up the new width.
                OnPropertyChanged("ItemWidth");
            }
            get
            {
                return _ItemWidth;
            }

        }
        public RFIDVisibilityBar()
        {
            InitializeComponent();
            this.SizeChanged += this.OnSizeChanged;
            this.BindingContextChanged += OnBindingContextChanged;
        }


        public RFIDVisibilityViewModel ViewModel { set; get; }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            ReCalculateItemWidth();
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            if (this.BindingContext != null)
            {
                // A non-null context of any other type makes this cast throw InvalidCastException.
                ViewModel = (RFIDVisibilityViewModel)this.BindingContext;
                ViewModel.ShownChanged += ShowHidePanel;
            }

            ReCalculateItemWidth();
        }

        private void ReCalculateItemWidth()
        {
            if (ViewModel != null && ViewModel.Items != null)
            {
                var width = _ItemsControl.Width;
                // Divides the items control's width evenly and truncates, so 300 across 4 items
                // gives 75.
                ItemWidth = (int)(width / ViewModel.Items.Count);
            }
        }

        private void CustomButton_Clicked(AldeLin.MNMenuItem item, ViewModelController.MNRect rect)
        {
            ViewModel.RFIDIconCommand.Execute(item);
        }

        public void ShowHidePanel(bool show, bool withAnimation)
        {

            // Makes the panel visible before growing it so the opening animation can be seen.
            if (show) MyControl.IsVisible = true;
            // Animates the height request from 0 to 50 when showing or from 50 to 0 when hiding,
            // over 500 ms, or with zero length when withAnimation is false.
            new Animation((x) => OnAnimationCallback(x), show ? 0 : 50, show ? 50 : 0).Commit(MyControl, "Height", length: (uint)(withAnimation ? 500 : 0), easing: Xamarin.Forms.Easing.CubicIn, finished: AnimationFinished);
        }

        private void OnAnimationCallback(double x)
        {
            if (!double.IsNaN(x))
            {
                MyControl.HeightRequest = x;
            }
        }

        private void AnimationFinished(double d, bool b)
        {
            // Hides the panel once it has collapsed to zero height.
            MyControl.IsVisible = (MyControl.HeightRequest != 0);
        }

        public void Destroy()
        {

            this.SizeChanged -= this.OnSizeChanged;
            this.BindingContextChanged -= OnBindingContextChanged;

            if (ViewModel != null)
            {
                ViewModel.ShownChanged -= ShowHidePanel;
            }
            _ItemsControl.Destroy();
            this.BindingContext = null;
            this.Content = null;
        }
    }
}
