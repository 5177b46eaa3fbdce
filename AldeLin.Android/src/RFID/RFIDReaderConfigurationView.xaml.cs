using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.RFID
{
    /// <summary>
    /// Choosing the RFID reader among the devices found, and testing it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RFIDReaderConfigurationView : ContentView
    {
        public RFIDReaderConfigurationView()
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
                ((RFIDReaderConfigurationViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((RFIDReaderConfigurationViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
