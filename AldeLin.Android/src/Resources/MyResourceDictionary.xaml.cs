/*
 * Code-behind for a XAML resource dictionary; the constructor loads its compiled XAML through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyResourceDictionary : ResourceDictionary
    {
        public MyResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
