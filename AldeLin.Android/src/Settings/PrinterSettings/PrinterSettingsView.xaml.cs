using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings.PrinterSettings
{
    /// <summary>
    /// One printer's settings: name, connection type, network address or Bluetooth device.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSettingsView : ContentView
    {
        public PrinterSettingsView()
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
                ((PrinterSettingsViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((PrinterSettingsViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
