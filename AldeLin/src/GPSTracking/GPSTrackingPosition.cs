using AldeLin.Card.FieldValues;
using System;

namespace AldeLin.GPSTracking
{
    public class MNPosition
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    public class GPSTrackingPosition : MNPosition
    {
        public DateTime Time { get; set; }
        public double Accuracy { get; set; }

        /// <summary>
        /// Time is kept in UTC, and this converts it to local time for display.
        /// </summary>
        public DateTime LocalDateTime => Time.ToLocalTime();

        public GPSTrackingPosition()
        {
        }

        public GPSTrackingPosition(DateTime time, double longitude, double latitude, double verticalAccuracy,
            double horizontalAccuracy)
        {
            Time = time;
            Longitude = longitude;
            Latitude = latitude;

            // Averages the vertical and horizontal accuracy when both are known, uses the one that
            // is known otherwise, and uses 0 when neither is.
            if (double.IsNaN(verticalAccuracy))
            {
                Accuracy = double.IsNaN(horizontalAccuracy) ? 0 : horizontalAccuracy;
            }
            else
            {
                Accuracy = double.IsNaN(horizontalAccuracy) ? verticalAccuracy : (verticalAccuracy + horizontalAccuracy) / 2;
            }

            FixAccuracy();
        }

        /// <summary>
        /// NaN becomes 0 and infinity becomes 1000, so the value can be serialized before upload.
        /// </summary>
        public void FixAccuracy()
        {
            if (double.IsNaN(Accuracy))
            {
                Accuracy = 0;
                return;
            }

            if (double.IsInfinity(Accuracy))
            {
                Accuracy = 1000;
                return;
            }
        }

        /// <summary>
        /// This constructor does not clean up the accuracy. FixAccuracy runs later, in the
        /// uploader.
        /// </summary>
        public GPSTrackingPosition(DateTime time, double longitude, double latitude, double accuracy)
        {
            Time = time;
            Longitude = longitude;
            Latitude = latitude;
            Accuracy = accuracy;
        }

        public string ToString(bool withAccuracy)
        {
            return withAccuracy ? ToString() : $"Longitude: {Longitude}\nLatitude: {Latitude}";
        }

        public override string ToString()
        {
            return $"Longitude: {Longitude}\nLatitude: {Latitude}\nAccuracy: {Accuracy}";
        }
    }
}
