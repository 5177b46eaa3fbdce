using AldeLin.Card.FieldValues;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldeLin.GPSTracking
{
    /// <summary>
    /// Records tracked positions into the login settings store and uploads them on a timer.
    /// Subclasses supply the platform location manager.
    /// </summary>
    public abstract class GPSTrackingManagerBase : IDisposable
    {
        private GPSTrackingPosition _LastStoredLocation;
        private bool _UploadInProgress;
        private Object _WatcherReadyLock = new Object();
        private bool _WatcherReady;
        private ITimer _UploadTimer;
        private bool _FirstCoordinateArrived;

        private bool _TableInLoginDb;

        /// <summary>
        /// Minimum distance in metres and minimum time in seconds between stored points. The upload
        /// interval is also in seconds.
        /// </summary>
        protected int _MinimumDistance;
        protected int _MinimumTimeInterval;
        protected int _UploadInterval;

        private bool _Stopped = true;
        private object _StoppedLock = new object();

        private const string LOCATION_DATA_SEPARATOR = "@#%$_";

        private static object _LastLocationLock = new object();

        protected abstract void StartLocationManager();

        protected abstract void StopLocationManager();

        public virtual void Start(bool isInMainThread)
        {
            // check if gps tracking is enabled
            string enabled;
            // Tracking needs both the user flag GPSTrackingEnabled and the UseYourLocation
            // setting. A missing flag counts as off.
            SessionManager.Instance.UserInfos.TryGetValue("GPSTrackingEnabled", out enabled);
            if (enabled == null || BooleanFieldValue.RealValueToBoolean(enabled).Value == false)
                return;

            if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("UseYourLocation", true))
                return;

            Trace.LogInfo("GPSTrackingManagerBase::Start: starting");

            SetParameters(SessionManager.Instance.GeneralSetting.GPS.MinimumDistance,
                SessionManager.Instance.GeneralSetting.GPS.MinimumTimeInterval,
                SessionManager.Instance.GeneralSetting.GPS.UploadInterval);

            if (isInMainThread)
            {
                Start();
            }
            else
            {
                // The off-thread start is only posted to the UI thread. The event is never waited
                // on, so Start returns before tracking begins.
                ManualResetEvent readyEvent = new ManualResetEvent(false);
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    try
                    {
                        Start();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }
                    finally
                    {
                        readyEvent.Set();
                    }
                });
            }
        }

        private void Start()
        {
            // Stopping first lets Start be called repeatedly without leaving a second manager or
            // timer running.
            StopLocationManager();
            StopUploadTimer();
            _FirstCoordinateArrived = false;
            StartLocationManager();

            // Set last, so positions arriving during setup are dropped.
            IsStopped = false;
        }

        public virtual void Stop()
        {
            Trace.LogInfo("GPSTrackingManagerBase::Stop: called");

            IsStopped = true;

            StopLocationManager();
            StopUploadTimer();
            _LastStoredLocation = null;
        }

        private void SetParameters(int minimumDistance, int minimumTimeInterval, int uploadInterval)
        {
            // A value of -1 means use the defaults, which are 100 m, 1 s and 300 s.
            _MinimumDistance = (minimumDistance == -1) ? 100 : minimumDistance;
            _MinimumTimeInterval = (minimumTimeInterval == -1) ? 1 : minimumTimeInterval;
            _UploadInterval = (uploadInterval == -1) ? 300 : uploadInterval;
        }

        public void UploadAndDelete()
        {
            DateTime lastLoctionTime = DateTime.UtcNow;
            IList<GPSTrackingPosition> positions;
            Action<DateTime> deleteSentPositions = to => SessionManager.Instance.SettingsByLogin.DeleteGPSTrackingPositions(to);

            // The main database is tried once. After that, the login settings store is always
            // used, even if the first read succeeded. Sent positions are deleted from the store
            // they were read from.
            if (!_TableInLoginDb)
            {
                try
                {
                    positions = SessionManager.Instance.DatabaseManager.GetGPSTrackingPositions(lastLoctionTime);
                    deleteSentPositions = to => SessionManager.Instance.DatabaseManager.DeleteGPSTrackingPositions(to);
                }
                catch (Exception)
                {
                    positions = SessionManager.Instance.SettingsByLogin.GetGPSTrackingPositions(lastLoctionTime);
                }
                _TableInLoginDb = true;
            }
            else
            {
                positions = SessionManager.Instance.SettingsByLogin.GetGPSTrackingPositions(lastLoctionTime);
            }

            if (positions.Count == 0)
            {
                return;
            }

            List<GPSTrackingPosition> list = new List<GPSTrackingPosition>();
            foreach (GPSTrackingPosition position in positions)
            {
                list.Add(position);

                // Sends in batches of 20 and deletes up to each batch's last time after it goes
                // out. If an upload fails, later batches stay stored for the next run.
                if (list.Count == 20)
                {
                    GPSTrackUploader uploader = new GPSTrackUploader();
                    uploader.Upload(list);
                    // This delete by time assumes the positions come back in ascending time order.
                    deleteSentPositions(list.Last().Time);
                    list.Clear();
                }
            }

            if (list.Count > 0)
            {
                new GPSTrackUploader().Upload(list);
                deleteSentPositions(list.Last().Time);
            }
        }

        protected void OnPositionChanged(GPSTrackingPosition newLocation)
        {
            // A stopped manager still logs every incoming fix.
            Trace.LogInfo("New location = {0}, {1}", newLocation.Longitude.ToString(), newLocation.Latitude.ToString());

            if (IsStopped)
            {
                Trace.LogInfo("Location skipped (stopped)");
                return;
            }

            if (SessionManager.Instance == null)
            {
                Trace.LogInfo("Location skipped (SessionManager)");
                return;
            }

            // Stored times are UTC, so the comparisons with the stored last location agree.
            newLocation.Time = ConvertTimestampToUtc(newLocation.Time);

            lock (this)
            {
                if (_LastStoredLocation == null)
                {
                    // After a restart, the last point saved by the store is used as the baseline,
                    // so the first new fix is still filtered.
                    GPSTrackingPosition lastLocation = 
                        SessionManager.Instance.SettingsByLogin.GetLastGPSLocation();

                    if (lastLocation != null && lastLocation.Time != DateTime.MinValue)
                    {
                        _LastStoredLocation = lastLocation;
                    }
                }

                // With no baseline, the first fix is always stored.
                if (_LastStoredLocation == null)
                {
                    _LastStoredLocation = newLocation;
                }
                else
                {
                    TimeSpan timeDiff = newLocation.Time - _LastStoredLocation.Time;
                    double distance = CalculateDistance(newLocation, _LastStoredLocation);


                    // All three must hold. For example, with defaults, a fix 2 s and 150 m after
                    // the last one is kept, but one 0.5 s or 80 m after it is skipped.
                    if (timeDiff > new TimeSpan(0, 0, _MinimumTimeInterval) && distance > _MinimumDistance
                        && _LastStoredLocation.Time < newLocation.Time)
                    {
                        //new and the best location, store it               
                        _LastStoredLocation = newLocation;
                    }
                    else
                    {
                        //skip it
                        return;
                    }

                }

                // Save position
                try
                {
                    SessionManager.Instance.SettingsByLogin.InsertGPSTrackingPosition(newLocation);
                    SaveLastLocation(newLocation);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }

                // Create / reset upload timer
                if (!_FirstCoordinateArrived)
                {
                    if (ConnectionStateManager.Inst.IsUploadPossible)
                    {
                        // Create / reset upload timer
                        _FirstCoordinateArrived = true;

                        MNPlatform.Inst.BeginInvoke(() =>
                        {
                            StartUploadTimer();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Unspecified times are treated as local. UTC times are returned unchanged.
        /// </summary>
        public static DateTime ConvertTimestampToUtc(DateTime timestamp)
        {
            // If Kind is Unspecified then convert to Local
            if (timestamp.Kind == DateTimeKind.Unspecified)
            {
                timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Local);
            }

            // If result is Local then return ToUniversalTime() else return it
            if (timestamp.Kind == DateTimeKind.Local)
            {
                timestamp = timestamp.ToUniversalTime();
            }

            return timestamp;
        }

        /// <summary>
        /// Haversine distance in metres, using an earth radius of 6371 km. For example, 0.001° of
        /// latitude is about 111 m.
        /// </summary>
        private double CalculateDistance(GPSTrackingPosition loc1, GPSTrackingPosition loc2)
        {
            double degree2Radians = (Math.PI / 180);
            double phi1 = loc1.Latitude * degree2Radians;
            double lambda1 = loc1.Longitude * degree2Radians;
            double phi2 = loc2.Latitude * degree2Radians;
            double lambda2 = loc2.Longitude * degree2Radians;

            double deltaPhi = phi2 - phi1;
            double deltaLambda = lambda2 - lambda1;
            double a = Math.Sin(deltaPhi / 2) *
                Math.Sin(deltaPhi / 2) +
                    Math.Cos(phi1) *
                    Math.Cos(phi2) *
                    Math.Sin(deltaLambda / 2) *
                    Math.Sin(deltaLambda / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return 6371 * c * 1000;
        }

        protected void OnStatusChanged(bool ready)
        {
            lock (_WatcherReadyLock)
            {
                _WatcherReady = ready;
            }
        }

        private void StartUploadTimer()
        {

            _UploadTimer = MNPlatform.Inst.CreateTimer();
            // A zero delay makes the first upload run right away. Later runs are scheduled from
            // OnUploadTimeExpiredInThread.
            _UploadTimer.Start(OnUploadTimeExpired, 0);
        }

        private void StopUploadTimer()
        {
            if (_UploadTimer == null)
            {
                return;
            }

            _UploadTimer.Stop();
        }

        private void OnUploadTimeExpired()
        {
            Trace.LogInfo("OnUploadTimeExpired: called (gps)");
            ActionHelper.CallInThread(OnUploadTimeExpiredInThread);
        }

        private void OnUploadTimeExpiredInThread()
        {
            bool uploadInProgress;
            lock (this)
            {
                uploadInProgress = _UploadInProgress;
            }

            try
            {
                // Returning inside the try still reschedules the timer in the finally block, so
                // skipped ticks do not end the cycle.
                if (uploadInProgress)
                {
                    return;
                }

                if (IsStopped)
                {
                    return;
                }

                UploadPositions();

            }
            finally
            {
                if (_UploadTimer != null)
                {
                    // The interval is in seconds, so with the default 300 the next upload is
                    // 300000 ms later.
                    _UploadTimer.Start(OnUploadTimeExpired, _UploadInterval * 1000);
                }
            }
        }

        private void UploadPositions()
        {
            lock (this)
            {
                _UploadInProgress = true;
            }

            try
            {
                UploadAndDelete();
            }
            catch (Exception ex)
            {
                Trace.LogError("Error occured during GPS track upload: " + ex.Message);
            }
            finally
            {
                lock (this)
                {
                    _UploadInProgress = false;
                }
            }
        }

        private bool IsStopped
        {
            get
            {
                lock (_StoppedLock)
                {
                    return _Stopped;
                }
            }
            set
            {
                lock (_StoppedLock)
                {
                    _Stopped = value;
                }
            }
        }


        /// <summary>
        /// Saved fields are time, latitude, longitude and accuracy, joined by the separator.
        /// LoadLastLocation reads them back in the same order.
        /// </summary>
        public static void SaveLastLocation(GPSTrackingPosition location)
        {
            if (SessionManager.Instance == null ||
                SessionManager.Instance.AppDataBaseManager == null ||
                location == null)
                return;

            lock (_LastLocationLock)
            {
                String value = DateTimeFieldValue.DateToRealValue(location.Time) + 
                               LOCATION_DATA_SEPARATOR + 
                               DecimalFieldValue.DoubleToRealValue(location.Latitude) +
                               LOCATION_DATA_SEPARATOR + 
                               DecimalFieldValue.DoubleToRealValue(location.Longitude) +
                               LOCATION_DATA_SEPARATOR +
                               DecimalFieldValue.DoubleToRealValue(location.Accuracy);

                SessionManager.Instance.AppDataBaseManager.SaveSetting("LastGPSLocation", value);
            }
        }

        public static GPSTrackingPosition LoadLastLocation()
        {
            if (SessionManager.Instance == null ||
                SessionManager.Instance.AppDataBaseManager == null)
                return null;

            lock (_LastLocationLock)
            {
                String value = SessionManager.Instance.AppDataBaseManager.LoadSetting("LastGPSLocation");

                // A setting that is missing or empty means no location. A stored value with fewer
                // than four fields would fail when indexed.
                if (String.IsNullOrEmpty(value))
                    return null;

                var fields = StringHelper.Split(value, LOCATION_DATA_SEPARATOR, false);

                return new GPSTrackingPosition
                {
                    Time = DateTimeFieldValue.RealValueToDate(fields[0]).Value,
                    Latitude = DecimalFieldValue.RealValueToDouble(fields[1]).Value,
                    Longitude = DecimalFieldValue.RealValueToDouble(fields[2]).Value,
                    Accuracy = DecimalFieldValue.RealValueToDouble(fields[3]).Value,
                };
            }
        }

        protected virtual void Destroy()
        {
            Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both disposal paths stop tracking, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Trace.LogInfo("GPSTrackingManager::Dispose: called");
            Destroy();
        }
    }
}
