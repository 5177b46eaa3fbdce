using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings
{
    /// <summary>
    /// The intent a device-specific scanner broadcasts: action, category and the barcode's extra.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeDeviceSpecificSettingsView : ContentView
    {
        public BarcodeDeviceSpecificSettingsView()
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
                ((BarcodeDeviceSpecificSettingsViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((BarcodeDeviceSpecificSettingsViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
