/*
 * Data model for one map marker, a subclass that groups several records sharing a location, and
 * the rule for when coordinates count as usable.
 */
using System.Collections.Generic;

namespace AldeLin.Map
{
    public class MapPoint
    {
        public string FirstLine { get; set; }
        public string AddressText { get; set; }
        public string AddressParams { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public int Index { get; set; }
        public bool HideOpenButton { get; set; }

        /// <summary>
        /// Derived each time from the current coordinates through MapPointHelper.
        /// </summary>
        public bool IsLocationFilled { get { return MapPointHelper.IsLocationFilled(Longitude, Latitude); } }
        public bool IsOpened { get; set; }
        public bool IsCurrentPosition { get; set; }
    }

    /// <summary>
    /// Holds the original points that were merged because their coordinates matched; the inherited
    /// fields describe the shared spot.
    /// </summary>
    public class SamePlaceCombinedMapPoint : MapPoint
    {
        public List<MapPoint> Points { get; private set; }

        public SamePlaceCombinedMapPoint()
        {
            Points = new List<MapPoint>();
        }
    }

    public static class MapPointHelper
    {
        /// <summary>
        /// Both values must be present and in the valid degree ranges. The pair (0,0) is treated as
        /// no location, which matches the value MapHelper caches for blank addresses.
        /// </summary>
        public static bool IsLocationFilled(double? longitude, double? latitude)
        {
            return longitude.HasValue && latitude.HasValue && 
                longitude.Value >= -180 && longitude.Value <= 180 &&
                latitude.Value >= -90 && latitude.Value <= 90 &&
                (longitude.Value != 0 || latitude.Value != 0);
        }
    }
}
