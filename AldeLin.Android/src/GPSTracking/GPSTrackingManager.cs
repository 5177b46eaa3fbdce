/*
 * Starts an Android location service, binds to it, and forwards its location and status events to
 * the base tracking manager as GPSTrackingPosition values and availability flags.
 * StartLocationManager checks permissions and creates a fresh connection. It then starts and binds
 * the service on a background task. Only when Android reports the connection does the connected
 * handler subscribe to the service's events and push the distance and interval settings.
 * StopLocationManager unbinds and, if a binder had arrived, stops the service. The connection
 * object and the bound flag are the state shared between these steps.
 */
using Android.App;
using Android.Content;
using AldeLin.Utils;
using Plugin.CurrentActivity;
using System;
using System.Threading.Tasks;

namespace AldeLin.GPSTracking
{
    public class GPSTrackingManager : GPSTrackingManagerBase
    {
        /// <summary>
        /// Replaced on each start; its Binder stays null until Android reports the connection,
        /// which is what the LocationService property checks.
        /// </summary>
        private LocationServiceConnection _LocationServiceConnection;

        /// <summary>
        /// Set as soon as BindService has been requested, before the connection callback arrives,
        /// and cleared on unbind; StopLocationService does nothing while it is false.
        /// </summary>
        private bool _IsServiceBound;

        /// <summary>
        /// Gives null when no connection was ever created, but throws when a connection exists and
        /// its binder has not arrived yet.
        /// </summary>
        private LocationService LocationService
        {
            get
            {
                if (_LocationServiceConnection == null)
                {
                    return null;
                }

                if (_LocationServiceConnection.Binder == null)
                {
                    throw new Exception("Service not bound yet");
                }

                // return service control object that our service connection created when the service connection 
                //  was established
                return _LocationServiceConnection.Binder.Service;
            }
        }

        protected override void StartLocationManager()
        {
            // Check permissions
            PermissionManager _PermissionManager = new PermissionManager(CrossCurrentActivity.Current.Activity);
            // Both fine and coarse location must be granted; if either is missing, no connection
            // is created, no service is started and no status is reported.
            if (!(_PermissionManager.CheckPermission(Android.Manifest.Permission.AccessFineLocation) &&
                (_PermissionManager.CheckPermission(Android.Manifest.Permission.AccessCoarseLocation))))
            {
                return;
            }

            InitServiceConnection();

            // Start
            StartLocationService();
        }

        private void InitServiceConnection()
        {
            _LocationServiceConnection = new LocationServiceConnection(null);

            // The service is only reachable once this handler runs, so event wiring and settings
            // are applied here rather than at start.
            this._LocationServiceConnection.ServiceConnected += (object sender, ServiceConnectedEventArgs e) =>
            {
                Trace.LogDebug("Service Connected");

                this.LocationService.LocationChanged
                    += HandleLocationChanged;
                this.LocationService.ProviderDisabled
                    += HandleProviderDisabled;
                this.LocationService.ProviderEnabled
                    += HandleProviderEnabled;
                this.LocationService.StatusChanged
                    += HandleStatusChanged;
                this.LocationService.MinimumDistance = this._MinimumDistance;
                // The interval is multiplied by 1000 on the way to the service, so a value of 5
                // becomes 5000.
                this.LocationService.MinimumTimeInterval = this._MinimumTimeInterval * 1000;

                // Reports the tracker as available as soon as wiring is done, before the service
                // has sent any status of its own.
                OnStatusChanged(true);
            };
        }

        protected override void StopLocationManager()
        {
            StopLocationService();
        }

        private void StartLocationService()
        {
            // Starting and binding run on a new task so the caller returns at once; on API level O
            // and newer the service is started as a foreground service.
            new Task(() =>
            {
                Trace.LogDebug("Calling StartService");
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    Application.Context.StartForegroundService(new Intent(Application.Context, typeof(LocationService)));
                }
                else
                {
                    Application.Context.StartService(new Intent(Application.Context, typeof(LocationService)));
                }

                // Bind from service
                Intent locationServiceIntent = new Intent(Application.Context, typeof(LocationService));

                // Finally, bind to the service
                Trace.LogDebug("Calling service binding");
                // AutoCreate lets the bind create the service if it is not running; the
                // ServiceConnected handler from InitServiceConnection fires when the binder
                // arrives.
                Application.Context.BindService(locationServiceIntent, _LocationServiceConnection, Android.Content.Bind.AutoCreate);
                _IsServiceBound = true;
            }).Start();
        }

        private void StopLocationService()
        {
            Trace.LogDebug("StopLocationService");

            if (!_IsServiceBound)
            {
                return;
            }

            if (_LocationServiceConnection != null)
            {
                Trace.LogDebug("Unbinding from LocationService");
                Application.Context.UnbindService(_LocationServiceConnection);
                _IsServiceBound = false;
            }

            // StopSelf is reached through the binder's service, so a stop requested before the
            // connection completed unbinds without stopping the service.
            if (_LocationServiceConnection != null && _LocationServiceConnection.Binder != null)
            {
                Trace.LogDebug("Stopping the LocationService");
                this.LocationService.StopSelf();
            }
        }

        public void HandleProviderDisabled(object sender, Android.Locations.ProviderDisabledEventArgs e)
        {

        }

        public void HandleProviderEnabled(object sender, Android.Locations.ProviderEnabledEventArgs e)
        {

        }

        public void HandleStatusChanged(object sender, Android.Locations.StatusChangedEventArgs e)
        {
            // Only Available maps to true; every other status reports the tracker as unavailable.
            this.OnStatusChanged(e.Status == Android.Locations.Availability.Available);
        }

        public void HandleLocationChanged(object sender, Android.Locations.LocationChangedEventArgs e)
        {
            // Accuracy is passed for both of the last two arguments; Time is converted from Unix
            // milliseconds below.
            this.OnPositionChanged(new GPSTrackingPosition(ConvertUnixTimeToDateTime(e.Location.Time),
                                                            e.Location.Longitude,
                                                            e.Location.Latitude,
                                                            e.Location.Accuracy,
                                                            e.Location.Accuracy));
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC, so 1500 gives the epoch
        /// plus 1.5 seconds.
        /// </summary>
        private static DateTime ConvertUnixTimeToDateTime(long ticks)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return dtDateTime.AddMilliseconds(ticks);
        }
    }

    /// <summary>
    /// Wraps a LocationService so a client holding this binder can reach it through Service, as the
    /// manager does through its connection's Binder.
    /// </summary>
    public class LocationServiceBinder : Android.OS.Binder
    {
        protected LocationService _Service;
        public LocationService Service
        {
            get
            {
                return this._Service;
            }
        }
        public bool IsBound { get; set; }

        public LocationServiceBinder(LocationService service)
        {
            this._Service = service;
        }
    }

    public class ServiceConnectedEventArgs : EventArgs
    {
        public Android.OS.IBinder Binder { get; set; }
    }
}
