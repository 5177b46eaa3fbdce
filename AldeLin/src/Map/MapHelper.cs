/*
 * Turns list rows into map points ready for display. Each row goes through AddressHelper, and rows
 * with no address are dropped. UpdateLocation fills missing coordinates from a location cache in
 * the app database, or by geocoding the AddressParams text and caching the answer. Points with
 * exactly equal coordinates are then merged into one SamePlaceCombinedMapPoint. The output keeps
 * the order in which each location first appears.
 */
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Map
{
    public class MapHelper
    {
        public static List<MapPoint> GenerateMapPoints(IEnumerable<ListItem> listItems)
        {
            List<MapPoint> points = new List<MapPoint>();
            foreach (ListItem listItem in listItems)
            {
                MapPoint point = AddressHelper.GetMapPointFromListItem(listItem);
                if (point != null)
                {
                    UpdateLocation(point);
                    points.Add(point);
                }
            }

            //Add points with same location
            List<MapPoint> newPoints = new List<MapPoint>();
            // Repeatedly takes the first remaining point and gathers every later point with equal
            // coordinates. Nullable comparison treats two null values as equal, so points with no
            // coordinates group together. Example: A(1,2), B(3,4), C(1,2) yields [combined{A,C},
            // B].
            while (true)
            {
                MapPoint firstPoint = points.FirstOrDefault();
                if (firstPoint == null)
                {
                    break;
                }

                SamePlaceCombinedMapPoint combinePoint = null;
                List<int> removeItemIndexes = null;
                for (int i = 1; points.Count > i; i++)
                {
                    MapPoint anotherPoint = points[i];

                    if (firstPoint.Longitude == anotherPoint.Longitude &&
                        firstPoint.Latitude == anotherPoint.Latitude)
                    {
                        if (combinePoint == null)
                        {
                            combinePoint = new SamePlaceCombinedMapPoint();
                            combinePoint.Points.Add(firstPoint);

                            combinePoint.Index = firstPoint.Index;
                            // The combined point's title is the multiple-records text, followed on
                            // a new line by the first point's address text when it has one.
                            combinePoint.FirstLine = Strings.MULTIPLE_RECORD_FOUND;
                            combinePoint.HideOpenButton = firstPoint.HideOpenButton;
                            combinePoint.Longitude = firstPoint.Longitude;
                            combinePoint.Latitude = firstPoint.Latitude;
                            if (!string.IsNullOrEmpty(firstPoint.AddressText))
                            {
                                combinePoint.FirstLine = combinePoint.FirstLine + "\n" + firstPoint.AddressText;
                            }

                            removeItemIndexes = new List<int>();
                            removeItemIndexes.Add(0);
                        }

                        combinePoint.Points.Add(anotherPoint);
                        removeItemIndexes.Add(i);
                    }
                }

                if (combinePoint != null)
                {
                    newPoints.Add(combinePoint);
                    // Removal runs from the highest index down, so earlier indexes stay valid
                    // while items are taken out.
                    for (int i = removeItemIndexes.Count - 1; i >= 0; i--)
                    {
                        points.RemoveAt(removeItemIndexes[i]);
                    }
                }
                else
                {
                    newPoints.Add(firstPoint);
                    points.RemoveAt(0);
                }
            }
            //end fo add points with same location

            return newPoints;
        }

        /// <summary>
        /// Points that already have usable coordinates are left alone. A cache hit is used as is,
        /// even a cached (0,0), which IsLocationFilled still reports as unfilled.
        /// </summary>
        public static void UpdateLocation(MapPoint point)
        {
            if (point.IsLocationFilled)
            {
                return;
            }

            MNPosition position = LoadCoordinateFromCache(point.AddressParams);
            if (position != null)
            {
                point.Latitude = position.Latitude;
                point.Longitude = position.Longitude;
                return;
            }
            if (string.IsNullOrEmpty(point.AddressParams) || point.AddressParams.Trim().Length == 0)
            {
                // Blank addresses are cached as (0,0), so later calls stop at the cache and do not
                // try to geocode them again.
                SaveCoordinateToCache(point.AddressParams, new MNPosition { Latitude = 0, Longitude = 0 });
                return;
            }

            position = MNPlatform.Inst.GeocodeAddress(point.AddressParams);
            // A failed geocode caches nothing, so the same address is tried again next time.
            if (position != null)
            {
                point.Latitude = position.Latitude;
                point.Longitude = position.Longitude;
                SaveCoordinateToCache(point.AddressParams, new MNPosition { Latitude = point.Latitude.Value, Longitude = point.Longitude.Value });
            }
        }

        private static void SaveCoordinateToCache(string address, MNPosition position)
        {
            SessionManager.Instance.AppDataBaseManager.InsertLocation(address, position);
        }

        private static MNPosition LoadCoordinateFromCache(string address)
        {
            return SessionManager.Instance.AppDataBaseManager.LoadLocation(address);
        }
    }
}
