/*
 * Declares a GPS position screen bound to a map model and a current location. Its Init receives
 * refresh, stop and detail callbacks.
 */
using AldeLin.Map;
using System;

namespace AldeLin.GPSTracking
{
    public interface IGPSPositionView : IProgressView
    {
        string GPSTimeElapsed { get; set; }
        bool IsInProgress { get; set; }
        MapViewModel MapViewModel { get; set; }
        GPSTrackingPosition CurrentLocation { get; set; }
        void Init(Action refreshDel, Action stopDel, Action detailDel);
    }
}
