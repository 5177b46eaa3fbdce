/*
 * View model behind the map screen: a list of points or a current GPS position, plus callbacks for
 * item selection and scrolling. Destroy clears the state, then raises OnDestroy, then drops the
 * scroll handler.
 */
using AldeLin.GPSTracking;
using AldeLin.Utils;
using System;
using System.Collections.Generic;

namespace AldeLin.Map
{
    public class MapViewModel
    {
        public event Action OnDestroy;
        public event Action<MapPoint> OnScrollToPoint;

        public List<MapPoint> Points { get; set; }
        public GPSTrackingPosition CurrentLocation { get; set; }
        public bool ShowMultiPoints { get; set; }

        /// <summary>
        /// Set only by the multi-point constructor; SelectItem does nothing without it.
        /// </summary>
        private Action<int> _SelectItem;

        public MapViewModel()
        {
            Points = new List<MapPoint>();
        }

        public MapViewModel(GPSTrackingPosition point)
            : this()
        {
            CurrentLocation = point;
        }

        public MapViewModel(MapPoint mapPoint)
            : this()
        {
            Points.Add(mapPoint);
        }

        /// <summary>
        /// Does not chain to this(), and keeps a reference to the caller's list rather than a new
        /// one, so Destroy clears the caller's list too.
        /// </summary>
        public MapViewModel(List<MapPoint> mapPoints, Action<int> selectItem)
        {
            this._SelectItem = selectItem;
            Points = mapPoints;
            ShowMultiPoints = true;
        }

        public void SelectItem(int index)
        {
            if (_SelectItem != null)
            {
                _SelectItem(index);
            }
        }

        public void ScrollToPoint(MapPoint point)
        {
            if (OnScrollToPoint != null)
            {
                // The handler runs later through BeginInvoke. It is checked for null again when
                // the call runs, since Destroy can clear it before then.
                MNPlatform.Inst.BeginInvoke(() =>
                    {
                        var handler = OnScrollToPoint;
                        if (handler != null)
                        {
                            handler(point);
                        }
                    });
            }
        }

        /// <summary>
        /// After this, Points is null and SelectItem does nothing. OnDestroy runs after the state
        /// is cleared, and it is not itself unsubscribed.
        /// </summary>
        public void Destroy()
        {
            _SelectItem = null;

            if (Points != null)
            {
                Points.Clear();
                Points = null;
            }
            CurrentLocation = null;

            if (OnDestroy != null)
            {
                OnDestroy();
            }
            // Clearing the handler makes any scroll already queued with BeginInvoke skip.
            OnScrollToPoint = null;
        }
    }
}
