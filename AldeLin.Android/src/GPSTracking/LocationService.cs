/*
 * Runs GPS updates in an Android service and passes each location manager callback on as an event.
 * OnCreate takes the location manager, OnStartCommand raises the service to the foreground on
 * Android O and later and then requests updates, and setting either threshold requests them again;
 * OnDestroy removes them. Each bind returns a new binder, and the connection class keeps the
 * latest one and its IsBound flag, which a disconnect or the service's destruction clears.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using AldeLin.Utils;

namespace AldeLin.GPSTracking
{
    /// <summary>
    /// The service that GPSTrackingManager starts and binds: it asks the location manager for GPS updates at
    /// MinimumTimeInterval (ms) and MinimumDistance (m) and hands them on through its events.
    /// </summary>
    [Service]
    public class LocationService : Service, ILocationListener
    {
        private const int NotificationId = 10001;
        private const string ChannelId = "AldeLinLocation";

        private LocationManager _LocationManager;
        private LocationServiceBinder _Binder;
        /// <summary>
        /// Defaults: at most one update per 1000 ms, and a distance of 0, so no distance filter.
        /// </summary>
        private long _MinimumTimeInterval = 1000;
        private float _MinimumDistance;

        /// <summary>
        /// Each event starts with an empty handler so raising it needs no null check.
        /// </summary>
        public event EventHandler<LocationChangedEventArgs> LocationChanged = delegate { };
        public event EventHandler<ProviderDisabledEventArgs> ProviderDisabled = delegate { };
        public event EventHandler<ProviderEnabledEventArgs> ProviderEnabled = delegate { };
        public event EventHandler<StatusChangedEventArgs> StatusChanged = delegate { };

        /// <summary>
        /// Setting it while updates run asks for them again with the new interval.
        /// </summary>
        public long MinimumTimeInterval
        {
            get { return _MinimumTimeInterval; }
            set
            {
                _MinimumTimeInterval = value;
                // Before OnCreate the location manager is null and nothing is requested; the value
                // applies once the service starts.
                RequestUpdates();
            }
        }

        public float MinimumDistance
        {
            get { return _MinimumDistance; }
            set
            {
                _MinimumDistance = value;
                RequestUpdates();
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _LocationManager = (LocationManager)GetSystemService(Context.LocationService);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A service started with StartForegroundService has to show its notification at once.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, "GPS", NotificationImportance.Low));
                StartForeground(NotificationId, new AndroidX.Core.App.NotificationCompat.Builder(this, ChannelId).SetContentTitle("GPS").Build());
            }
            RequestUpdates();
            // Sticky asks Android to recreate the service after it is killed; the intent is not
            // read, so a restart with a null intent still requests updates.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // A new binder per bind; only the latest is kept for OnDestroy.
            _Binder = new LocationServiceBinder(this);
            return _Binder;
        }

        public override void OnDestroy()
        {
            if (_Binder != null)
            {
                _Binder.IsBound = false;
            }
            // Removing the listener stops callbacks to a destroyed service.
            _LocationManager?.RemoveUpdates(this);
            base.OnDestroy();
        }

        private void RequestUpdates()
        {
            if (_LocationManager == null)
            {
                return;
            }
            Trace.LogDebug("LocationService: requesting GPS updates every " + _MinimumTimeInterval + " ms / " + _MinimumDistance + " m");
            // Registering again with the same listener replaces its earlier interval and distance
            // on Android rather than adding a second request.
            _LocationManager.RequestLocationUpdates(LocationManager.GpsProvider, _MinimumTimeInterval, _MinimumDistance, this);
        }

        public void OnLocationChanged(Location location)
        {
            LocationChanged(this, new LocationChangedEventArgs(location));
        }

        public void OnProviderDisabled(string provider)
        {
            ProviderDisabled(this, new ProviderDisabledEventArgs(provider));
        }

        public void OnProviderEnabled(string provider)
        {
            ProviderEnabled(this, new ProviderEnabledEventArgs(provider));
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            StatusChanged(this, new StatusChangedEventArgs(provider, status, extras));
        }
    }

    /// <summary>
    /// The connection GPSTrackingManager binds LocationService through: Binder is the service's binder once
    /// connected, and ServiceConnected tells of it.
    /// </summary>
    public class LocationServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public event EventHandler<ServiceConnectedEventArgs> ServiceConnected = delegate { };

        public LocationServiceConnection(LocationServiceBinder binder)
        {
            Binder = binder;
        }

        public LocationServiceBinder Binder { get; set; }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of another type is ignored, and ServiceConnected is not raised.
            var serviceBinder = service as LocationServiceBinder;
            if (serviceBinder != null)
            {
                Binder = serviceBinder;
                Binder.IsBound = true;
                ServiceConnected(this, new ServiceConnectedEventArgs { Binder = service });
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // The binder stays set after a disconnect; only its flag is cleared.
            if (Binder != null)
            {
                Binder.IsBound = false;
            }
        }
    }
}
