/*
 * Page that binds the view model it is given. The first time it disappears, it tears down its
 * header control, clears the binding context and drops its content.
 */
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderForm : Xamarin.Forms.ContentPage
    {
        public HeaderForm(object viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            Disappearing += OnDisappearing;
        }

        private void OnDisappearing(object sender, System.EventArgs e)
        {
            // Unhooked before teardown so the handler runs only once.
            Disappearing -= OnDisappearing;
            Destroy();
        }
        
        private void Destroy()
        {
            _HeaderControl.Destroy();
            BindingContext = null;
            Content = null;
        }
    }
}
