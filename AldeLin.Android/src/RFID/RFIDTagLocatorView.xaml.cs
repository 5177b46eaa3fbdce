using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.RFID
{
    /// <summary>
    /// Locating one RFID tag: the tag and the RSSI threshold.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RFIDTagLocatorView : ContentView
    {
        public RFIDTagLocatorView()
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
                ((RFIDTagLocatorViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((RFIDTagLocatorViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
