using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Settings
{
    /// <summary>
    /// Choosing the RFID reader mode, configuring it and testing it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RFIDConfigureView : ContentView
    {
        public RFIDConfigureView()
        {
            InitializeComponent();
        }
    }
}
