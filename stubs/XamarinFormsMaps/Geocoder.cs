// Stand-in for Xamarin.Forms.Maps.Geocoder (Xamarin.Forms.Maps is not served; the real one asks the
// platform's geocoding service). This one answers from the addresses listed in the file that the setting
// ALDELIN_GEOCODER_FILE (environment variable) names: one address a line, "address<TAB>latitude<TAB>longitude"
// (invariant culture). An address matches a line when the two are equal ignoring case and surrounding blanks.
// With no such file, or no matching line, nothing is found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        public const string FILE_SETTING = "ALDELIN_GEOCODER_FILE";

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            return Task.Run(() => (IEnumerable<Position>)Find(address));
        }

        private static List<Position> Find(string address)
        {
            var positions = new List<Position>();
            string path = Environment.GetEnvironmentVariable(FILE_SETTING);
            if (address == null || string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return positions;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3 || !string.Equals(parts[0].Trim(), address.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                {
                    positions.Add(new Position(latitude, longitude));
                }
            }

            return positions;
        }
    }
}
