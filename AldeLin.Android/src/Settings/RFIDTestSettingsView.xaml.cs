/*
 * Code-behind for a Xamarin.Forms view whose layout is built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AldeLin.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RFIDTestSettingsView : ContentView
	{
		public RFIDTestSettingsView ()
		{
			this.InitializeComponent ();
		}
	}
}
