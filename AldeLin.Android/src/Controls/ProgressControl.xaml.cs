/*
 * A content view built from compiled XAML, which Destroy later strips of its binding context and
 * child content.
 */
using AldeLin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressControl : ContentView
    {
        public ProgressControl()
        {
            // Loads this view's compiled XAML markup.
            InitializeComponent();
        }

        public void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
