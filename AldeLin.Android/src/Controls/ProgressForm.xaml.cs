/*
 * Shows a page bound to the given view model; when it first disappears, it calls Destroy on
 * _ProgressControl and clears the binding context and content.
 */
using System;
using Xamarin.Forms.Xaml;

using Xamarin.Forms;

namespace AldeLin.Controls {
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressForm : ContentPage {
        
        public ProgressForm(object viewModel) {
            this.InitializeComponent();
            this.BindingContext = viewModel;
            this.Disappearing += OnDisappearing;
        }
        private void OnDisappearing(object sender, EventArgs e)
        {
            // Unhooking first means teardown runs only once, even if the page disappears again.
            this.Disappearing -= OnDisappearing;

            Destroy();
        }
        
        private void Destroy()
        {
            _ProgressControl.Destroy();
            BindingContext = null;
            Content = null;
        }
    }
}
