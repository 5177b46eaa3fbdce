using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.GPSTracking
{
    /// <summary>
    /// The current GPS position: how old it is, refresh, stop and details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPSPositionView : ContentView
    {
        public GPSPositionView()
        {
            InitializeComponent();
            BindingContextChanged += OnBindingContextChanged;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Only the first binding context is hooked; its destruction tears the view down.
            BindingContextChanged -= OnBindingContextChanged;
            if (BindingContext != null)
            {
                ((GPSPositionViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((GPSPositionViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
