/*
 * A page that shows the footer control bound to a given view model and passes SelectedLength
 * straight through to it.
 */
using AldeLin.Utils;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterForm : ContentPage
    {
        public int SelectedLength
        {
            get => _FooterControl.SelectedLength;
            set => _FooterControl.SelectedLength = value;
        }

        public FooterForm(object viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            Disappearing += OnDisappearing;
        }

        void OnDisappearing(object sender, EventArgs e)
        {
            // Unsubscribing first makes the teardown run only once. Afterwards the page has no
            // content, so showing it again would display nothing.
            Disappearing -= OnDisappearing;

            Destroy();
        }

        private void Destroy()
        {
            _FooterControl.Destroy();

            BindingContext = null;
            Content = null;
        }
    }
}
