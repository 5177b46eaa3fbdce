// Stand-in for Xamarin.Forms.Maps.Position (Xamarin.Forms.Maps is not served): a latitude/longitude pair.
namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}
