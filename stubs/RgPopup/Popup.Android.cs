// Stand-in for Rg.Plugins.Popup's Android start-up: Popup.Init ties the library to the activity. Popups here
// are kept by PopupNavigation and shown by the host from its stack, so there is nothing to attach.
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static partial class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}
