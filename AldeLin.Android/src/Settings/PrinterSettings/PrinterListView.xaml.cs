using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings.PrinterSettings
{
    /// <summary>
    /// The saved printers: pick one to edit, delete one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterListView : ContentView
    {
        public PrinterListView()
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
                ((PrinterListViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((PrinterListViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
