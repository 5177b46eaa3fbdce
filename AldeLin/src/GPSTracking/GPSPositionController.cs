using AldeLin.Card.FieldValues;
using AldeLin.Map;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;

using System.Timers;

namespace AldeLin.GPSTracking
{
    /// <summary>
    /// Drives the current-position dialog by fetching a location, showing it, and refreshing it
    /// when it is stale.
    /// </summary>
    public class GPSPositionController : ControllerBase
    {
        private IGPSPositionView _View;
        private LocationObtainer _LocationObtainer;

        /// <summary>
        /// Stays true while an error box is open, so refresh requests are ignored until the user
        /// closes it.
        /// </summary>
        private bool _RefreshDisabled;

        public GPSPositionController(IGPSPositionView view)
            : base(view)
        {
            _View = view;
            _RefreshDisabled = false;

            // The view gets three callbacks in this order: refresh, stop, and show details.
            _View.Init(() => StartObtainingLocation(true), () => StopObtainingLocation(),
                () =>
                {
                    MapViewModel viewModel = _View.MapViewModel;
                    if (viewModel.CurrentLocation != null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.Show(Strings.DIALOG_DETAILS,
                            new DateTimeFieldValue(viewModel.CurrentLocation.LocalDateTime).GetVisible(false, false) + "\n" +
                            viewModel.CurrentLocation, () => { });
                    }
                });

            _View.MapViewModel = new MapViewModel();

            // do not filter first position if it is GetLast
            StartObtainingLocation(false);

        }

        /// <summary>
        /// Replaces any running obtainer. The old one is not cancelled here, so its callback can
        /// still arrive.
        /// </summary>
        private void StartObtainingLocation(bool force)
        {
            if (_RefreshDisabled)
                return;

            _View.IsInProgress = true;
            _LocationObtainer = new LocationObtainer();
            _LocationObtainer.Start(force, OnThreadFinished);
        }

        public void StopObtainingLocation()
        {
            _View.IsInProgress = false;
            if (_LocationObtainer != null)
            {
                _LocationObtainer.Cancel();
                _LocationObtainer = null;
            }
        }

        /// <summary>
        /// Runs on a worker thread, which is why all view work is sent to the UI thread.
        /// </summary>
        private void OnThreadFinished(GPSTrackingPosition location, string errorMessage)
        {
            if (location == null)
            {
                // Set right away, before the error box appears, so refresh clicks in between are
                // ignored too.
                _RefreshDisabled = true;
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    if (_View == null)
                        return;
                    MNPlatform.Inst.MessageBoxHelper.ShowError(errorMessage, 
                        () => _RefreshDisabled = false);
                    StopObtainingLocation();
                });
                return;
            }

            GPSTrackingManagerBase.SaveLastLocation(location);

            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                if (_View == null)
                    return;
                _View.CurrentLocation = location;
                _View.MapViewModel = new MapViewModel(location);

                StopObtainingLocation();

                // If the cached fix is more than 5 minutes old, a fresh one is requested
                // automatically. With force set, the cache is skipped, so this does not loop.
                TimeSpan delta = DateTime.Now - _View.MapViewModel.CurrentLocation.LocalDateTime;
                if (delta.TotalMinutes > 5)
                {
                    StartObtainingLocation(true);
                }
            }));
        }

        public override void Destroy()
        {
            StopObtainingLocation();
            base.Destroy();
            _View = null;
        }
    }

    /// <summary>
    /// Gets one position on a worker thread and reports it once through the finish action, unless
    /// Cancel was called first.
    /// </summary>
    class LocationObtainer
    {
        Object _Lock = new Object();
        Action<GPSTrackingPosition, string> _FinishAction;

        internal void Start(bool force, Action<GPSTrackingPosition, string> finishAction)
        {
            lock (_Lock)
            {
                _FinishAction = finishAction;
            }

            ActionHelper.CallInThread(() =>
             {
                 GPSTrackingPosition currentLocation = null;
                 string errorMessage = Strings.CURRENT_GPS_REFRESH_FAILED;

                 try
                 {
                     // Without force, the platform's cached fix is tried first, then the stored
                     // last location.
                     if (!force)
                     {
                         // try to use cached position first
                         try
                         {
                             currentLocation = MNPlatform.Inst.GetCurrentGPSPosition(true);
                         }
                         catch (Exception) { }
                         if (currentLocation == null)
                         {
                             currentLocation = GPSTrackingManagerBase.LoadLastLocation();
                         }

                         if (currentLocation != null)
                         {
                             // Returning here still runs the finally block, so the cached position
                             // is reported.
                             return;
                         }
                     }

                     //try to get fresh position
                     try
                     {
                         currentLocation = MNPlatform.Inst.GetCurrentGPSPosition(false);
                     }
                     catch (Exception ex)
                     {
                         // A denied permission adds its own note to the error. Any other error is
                         // rethrown, but the finally block reports a null location first.
                         if (ex is PermissionDeniedException)
                         {
                             errorMessage += "\n" + Strings.PERMISSION_MESSAGE_DENIED;
                         }
                         else
                         {
                             throw;
                         }
                     }
                 }
                 finally
                 {
                     lock (_Lock)
                     {
                         // Calling under the lock means Cancel either waits for the callback to
                         // finish or fully prevents it.
                         if (_FinishAction != null)
                         {
                             _FinishAction(currentLocation, errorMessage);
                         }
                     }
                 }
             });
        }

        internal void Cancel()
        {
            lock (_Lock)
            {
                _FinishAction = null;
            }
        }
    }

    public class PermissionDeniedException : Exception
    {
        public PermissionDeniedException() { }
    }
}
