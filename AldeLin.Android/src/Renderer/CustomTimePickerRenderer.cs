/*
 * Creates the 24-hour time picker dialog for Xamarin.Forms time pickers on Android, with this
 * renderer as the time-set listener, and keeps the dialog in _Dialog. On API 23 devices whose
 * manufacturer name contains "samsung", the dialog is built with an explicit theme resource id;
 * other devices use the default theme. When the configuration changes while the dialog is showing,
 * the element's focus is cycled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Renderer
{
    public class CustomTimePickerRenderer : TimePickerRenderer, TimePickerDialog.IOnTimeSetListener
    {
        private TimePickerDialog _Dialog;

        public CustomTimePickerRenderer(Context context) : base(context)
		{
		}

		protected override TimePickerDialog CreateTimePickerDialog(int hours, int minutes)
		{
            // The manufacturer is lowercased before the match, so any casing of the name is
            // caught, and a null manufacturer skips the check.
            if (Build.VERSION.SdkInt == BuildVersionCodes.M && DeviceInfo.Manufacturer != null
            && DeviceInfo.Manufacturer.ToLower().Contains("samsung"))
            {
                _Dialog = new TimePickerDialog(CrossCurrentActivity.Current.Activity, 2131689676,
                this, hours, minutes, true);
            }
            else
            {
                _Dialog = new TimePickerDialog(CrossCurrentActivity.Current.Activity, this, hours, minutes, true);
            }

            return _Dialog;
		}

        protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The focus cycle runs only while a dialog is showing; a closed or never-created
            // dialog leaves focus unchanged.
            if (_Dialog != null && _Dialog.IsShowing)
            {
                var time = (VisualElement)Element;
                time.Unfocus();
                time.Focus();
            }
        }

    }
}
