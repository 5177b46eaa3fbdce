using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Login
{
    /// <summary>
    /// The login configurations: pick one, edit one, add or import one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginConfigurationListView : ContentView
    {
        public LoginConfigurationListView()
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
                ((LoginConfigurationListViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((LoginConfigurationListViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
