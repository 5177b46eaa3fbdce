using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.List
{
    /// <summary>
    /// A list page on Android: the page's title bar, its rows and its toolbar, as the card page has them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewFormAndroid : ContentPage
    {
        public ListViewFormAndroid(ListViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
