using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls.CheckList
{
    /// <summary>
    /// A list to pick from: tapping a row reports its id; checked rows show the selected mark.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckListView : ContentView
    {
        public CheckListView()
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
                ((CheckListViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((CheckListViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
