using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.List
{
    /// <summary>
    /// A list shown in a dialog (a look-up list): the list page's content.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewForm : ContentView
    {
        public ListViewForm()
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
                ((ListViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((ListViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
