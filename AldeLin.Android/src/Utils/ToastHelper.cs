/*
 * Shows Android toasts on the current activity. An interval above 1000 gives a long toast, and any
 * other interval gives a short one.
 */
using Android.Widget;
using Plugin.CurrentActivity;


namespace AldeLin.Utils
{
    public class ToastHelper : IToastHelper
    {
        public void Show(string text, int interval)
        {
            Show(text, interval, true);
        }

        public void Show(string text)
        {
            // 1001 is the smallest interval that selects the long length, so this overload and the
            // ones like it show long toasts.
            Show(text, 1001, true);
        }

        public void Show(string text, bool withSound)
        {
            Show(text, 1001, withSound);
        }

        public void Show(string text, int interval, bool withSound)
        {
            Toast.MakeText(CrossCurrentActivity.Current.Activity, text, interval > 1000 ? ToastLength.Long : ToastLength.Short).Show();
        }

        public void ShowWithForce(string text)
        {
            Show(text, 1001, true);
        }
    }
}
