/*
 * Finds the centre of the bounding box around a set of coordinates. It also finds half the
 * great-circle distance across that box's diagonal, using the haversine formula on a sphere with a
 * radius of 6367 km.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Utils
{
    public class LocationHelper
    {
        public const double EarthRadiusInKilometers = 6367.0;

        public static double ToRadian(double val) { return val * (Math.PI / 180); }

        public static double DiffRadian(double val1, double val2) { return LocationHelper.ToRadian(val2) - LocationHelper.ToRadian(val1); }


        /// <summary>
        /// Math.Min(1, ...) clamps rounding error. Without it, Asin could get a value slightly
        /// above 1 and return NaN.
        /// </summary>
        private static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
        { return LocationHelper.EarthRadiusInKilometers * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((LocationHelper.DiffRadian(lat1, lat2)) / 2.0), 2) + Math.Cos(LocationHelper.ToRadian(lat1)) * Math.Cos(LocationHelper.ToRadian(lat2)) * Math.Pow(Math.Sin((LocationHelper.DiffRadian(lng1, lng2)) / 2.0), 2))))); }

        /// <summary>
        /// Returns a radius in kilometres. Latitudes and longitudes are reduced separately, so the
        /// pairs are never matched up, and an empty list makes Min and Max throw. Example: points
        /// (0,0) and (0,2) give the centre (0,1); the 2° arc is about 222 km, so the result is
        /// about 111 km.
        /// </summary>
        public static double GetCenterOfLocations(List<double> latitudes, List<double> longitudes, out double centerLatitude, out double centerLongitude)
        {
            double minLat = latitudes.Min();
            double maxLat = latitudes.Max();

            double minLong = longitudes.Min();
            double maxLong = longitudes.Max();

            centerLatitude = (minLat + maxLat) / 2;
            centerLongitude = (minLong + maxLong) / 2;

            return LocationHelper.CalcDistance(minLat, minLong, maxLat, maxLong) / 2;
        }
    }
}
