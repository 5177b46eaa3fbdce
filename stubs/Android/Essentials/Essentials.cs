// Stand-in for Xamarin.Essentials (see XamarinEssentials.csproj): the members the Android front end and the Xamarin
// layer call, answered by the Android host stand-in (screen metrics, the device's maker, the clipboard, permissions,
// the UI thread and the location manager).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }

    public enum DisplayRotation { Unknown = 0, Rotation0 = 1, Rotation90 = 2, Rotation180 = 3, Rotation270 = 4 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Only stored here, unlike Xamarin.Essentials, which sets or clears the window's
        /// keep-screen-on flag.
        /// </summary>
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var m = Application.Context.Resources.DisplayMetrics;
                // Rotation follows only width against height, unlike Xamarin.Essentials, which
                // reads the display's real rotation, so 180 and 270 never appear.
                bool landscape = m.WidthPixels > m.HeightPixels;
                return new DisplayInfo(m.WidthPixels, m.HeightPixels, m.Density, landscape ? DisplayOrientation.Landscape : DisplayOrientation.Portrait,
                    landscape ? DisplayRotation.Rotation90 : DisplayRotation.Rotation0);
            }
        }
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => global::Android.OS.Build.Manufacturer;
        public static string Model => global::Android.OS.Build.Model;
        /// <summary>
        /// Gives the model, unlike Xamarin.Essentials, which reads the user-set device name first.
        /// </summary>
        public static string Name => global::Android.OS.Build.Model;
        public static string VersionString => global::Android.OS.Build.VERSION.Release;
    }

    public static class Clipboard
    {
        static ClipboardManager Manager => (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);

        public static bool HasText => Manager.HasPrimaryClip && Manager.PrimaryClip.GetItemAt(0).Text != null;

        public static Task SetTextAsync(string text)
        {
            Manager.PrimaryClip = ClipData.NewPlainText("Text", text ?? string.Empty);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(HasText ? Manager.PrimaryClip.GetItemAt(0).Text : null);
    }

    public static class MainThread
    {
        public static bool IsMainThread => ActivityHost.IsUiThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                ActivityHost.Post(action);
        }
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public static class Permissions
    {
        /// <summary>A permission group: granted when the host grants all of its Android permissions.</summary>
        public abstract class BasePermission
        {
            protected abstract string[] AndroidPermissions { get; }

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                foreach (string p in AndroidPermissions)
                    if (Application.Context.CheckSelfPermission(p) != Permission.Granted)
                        return Task.FromResult(PermissionStatus.Denied);
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>The host answers a request as it answers a check (no user is asked).</summary>
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string[] AndroidPermissions => new[] { global::Android.Manifest.Permission.AccessCoarseLocation, global::Android.Manifest.Permission.AccessFineLocation };
        }

        public class Camera : BasePermission
        {
            protected override string[] AndroidPermissions => new[] { global::Android.Manifest.Permission.Camera };
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    /// <summary>Positions from the host's location manager (its GPS provider).</summary>
    public static class Geolocation
    {
        static LocationManager Manager => (LocationManager)Application.Context.GetSystemService(Context.LocationService);

        /// <summary>
        /// Altitude is never filled in here, unlike Xamarin.Essentials, which copies it when the
        /// fix has one.
        /// </summary>
        static Location From(global::Android.Locations.Location l) => l == null ? null : new Location(l.Latitude, l.Longitude)
        {
            Accuracy = l.HasAccuracy ? l.Accuracy : (double?)null,
            Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(l.Time),
        };

        /// <summary>
        /// Only the GPS provider's last fix is read, unlike Xamarin.Essentials, which picks the
        /// best fix across providers.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(From(Manager.GetLastKnownLocation(LocationManager.GpsProvider)));

        /// <summary>
        /// The request's accuracy and timeout are ignored and the last GPS fix (or null) comes
        /// back, unlike Xamarin.Essentials, which asks for a fresh position.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (!Manager.IsProviderEnabled(LocationManager.GpsProvider))
                throw new FeatureNotEnabledException("Location services are not enabled on the device.");
            return Task.FromResult(From(Manager.GetLastKnownLocation(LocationManager.GpsProvider)));
        }

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest());
    }
}
