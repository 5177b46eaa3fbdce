/*
 * A Xamarin.Forms view that hooks its first non-null binding context's OnDestroy event; when that
 * fires, it unhooks and releases its binding context and content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeConfigurationView : ContentView
    {
        public BarcodeConfigurationView()
        {
            InitializeComponent();

            BindingContextChanged += OnBindingContextChanged;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Detaching here means only the first binding context change is handled, so later ones
            // subscribe to nothing.
            BindingContextChanged -= OnBindingContextChanged;

            if (BindingContext != null)
            {
                ((BarcodeConfigurationViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            // Unhooks before Destroy clears BindingContext, since afterwards the view model is no
            // longer reachable.
            if (BindingContext != null)
            {
                ((BarcodeConfigurationViewModel)BindingContext).OnDestroy -= OnDestroy;
            }

            Destroy();
        }

        private void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
