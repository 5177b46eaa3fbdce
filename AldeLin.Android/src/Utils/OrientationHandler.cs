/*
 * Lets shared code lock or release the screen orientation of the current Android activity. The
 * assembly attribute registers the class with the Xamarin.Forms DependencyService. Each call sets
 * RequestedOrientation on whichever activity is current at that moment, so it affects only that
 * activity.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AldeLin.X.Platform.Utils;
using Plugin.CurrentActivity;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(AldeLin.Utils.OrientationHandler))]

namespace AldeLin.Utils
{
    public class OrientationHandler : IOrientationHandler
    {

        #region IOrientationHandler Members

        public void ForceLandscape()
        {
            CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
        }

        public void ForcePortrait()
        {
            CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
        }

        public void Reset()
        {
            // Unspecified hands the choice of orientation back to the system.
            CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
        }

        public void ForceActualOrientation()
        {
            // Locked keeps whatever orientation the screen has at that moment, rather than forcing
            // a particular one.
            CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;
        }

        #endregion

        /// <summary>
        /// Maps a display rotation to the matching screen orientation; for example, Rotation90
        /// gives Landscape. Unknown values give Unspecified.
        /// </summary>
        Android.Content.PM.ScreenOrientation Convert(SurfaceOrientation orientation)
        {
            switch (orientation)
            {
                case SurfaceOrientation.Rotation0: return Android.Content.PM.ScreenOrientation.Portrait;
                case SurfaceOrientation.Rotation180: return Android.Content.PM.ScreenOrientation.ReversePortrait;
                case SurfaceOrientation.Rotation90: return Android.Content.PM.ScreenOrientation.Landscape;
                case SurfaceOrientation.Rotation270: return Android.Content.PM.ScreenOrientation.ReverseLandscape;
                default: return Android.Content.PM.ScreenOrientation.Unspecified;
            }
        }
    }
}
