using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.List.Sort
{
    /// <summary>
    /// The sort dialog: the keys to sort by and the direction.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortView : ContentView
    {
        public SortView()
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
                ((SortViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((SortViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
