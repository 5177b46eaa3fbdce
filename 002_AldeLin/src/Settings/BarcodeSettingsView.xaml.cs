using AldeLin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using GalaSoft.MvvmLight.Messaging;

namespace AldeLin.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
