// Stand-in for the TSL RFID SDK's Bluetooth parts (TechnologySolutions.Rfid.AsciiProtocol.Extensions.Classic
// and .BluetoothLE): a reader's Bluetooth address and pairing with it.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions.Classic;

namespace TechnologySolutions.Rfid.AsciiProtocol.Extensions.Classic
{
    /// <summary>
    /// Six octets, written "01:23:45:67:89:AB".
    /// </summary>
    public class BluetoothAddress
    {
        private readonly byte[] _Octets;

        private BluetoothAddress(byte[] octets)
        {
            _Octets = octets;
        }

        public static BluetoothAddress Parse(string address)
        {
            string[] parts = (address ?? string.Empty).Split(':', '-');
            if (parts.Length != 6 || parts.Any(p => p.Length != 2))
            {
                throw new FormatException(string.Format("'{0}' is not a Bluetooth address", address));
            }
            return new BluetoothAddress(parts.Select(p => byte.Parse(p, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray());
        }

        public override string ToString()
        {
            return string.Join(":", _Octets.Select(o => o.ToString("X2", CultureInfo.InvariantCulture)));
        }
    }
}

namespace TechnologySolutions.Rfid.AsciiProtocol.Extensions.BluetoothLE
{
    public interface IBluetoothSecurity
    {
        /// <summary>
        /// True when the device with this address is paired.
        /// </summary>
        Task<bool> PairAsync(BluetoothAddress address);
    }
}
