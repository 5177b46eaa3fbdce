/*
 * Wraps a HomeItemViewModel in a Java.Lang.Object; Dispose runs the base Java disposal first, then
 * clears Item so the wrapper stops referencing the view model.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Rg.Plugins.Popup.Services;

namespace AldeLin.Home
{
    public class AndroidHomeItem : Java.Lang.Object
    {
        public HomeItemViewModel Item;

        public AndroidHomeItem(HomeItemViewModel item)
        {
            Item = item;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Item = null;
        }
    }
}
