/*
 * Immutable touch sample with a timestamp; VelocityFrom divides the straight-line distance from an
 * earlier point by the elapsed time.
 */
using System;

namespace AldeLin.Card.Signature
{
    public class Point
    {
        public float X { get; private set; }
        public float Y { get; private set; }
        public Int64 Time { get; private set; }

        public Point(float x, float y, long time)
        {
            X = x;
            Y = y;
            Time = time;
        }

        private float DistanceTo(Point start)
        {
            return (float)Math.Sqrt(Math.Pow(X - start.X, 2) + Math.Pow(Y - start.Y, 2));
        }

        public float VelocityFrom(Point start)
        {
            // If both times are equal, the float division yields infinity, or NaN when the points
            // also coincide.
            return this.DistanceTo(start) / (this.Time - start.Time);
        }
    }

}
