using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Printer
{
    /// <summary>
    /// How many labels to print, on which printer.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintQuantityView : ContentView
    {
        public PrintQuantityView()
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
                ((PrintQuantityViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((PrintQuantityViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
