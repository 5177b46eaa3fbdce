/*
 * Defines a Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeTestView : ContentView
    {
        public BarcodeTestView()
        {
            // Builds the elements declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
