/*
 * Connects to TSL readers over Bluetooth Classic on Android, and forwards the Android activity
 * lifecycle to the transport manager held in _Manager.
 */
using System;
using System.Linq;
using  System.Collections.Generic;
using System.Threading.Tasks;

using TechnologySolutions.Rfid.AsciiProtocol.Transports;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions.BluetoothLE;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;

using TechnologySolutions.Rfid.AsciiProtocol.Extensions.Classic;
using Android.Content;
using Java.Interop;

namespace AldeLin.RFID
{
    public class TSLConnectionHelperAndroid : TSLConnectionHelperBase, IAndroidLifecycle
    {
        /// <summary>
        /// Pairs with the device at the given Bluetooth address and throws if pairing fails. It
        /// then lists the Bluetooth Classic transports and returns the first whose display line
        /// contains the address text, or null when none matches.
        /// </summary>
        public override async Task<IAsciiTransport> GetTransport(string connectionId)
        {
            BluetoothAddress address = BluetoothAddress.Parse(connectionId);
            bool paired = await _Manager.BluetoothSecurity.PairAsync(address);
            if (!paired)
                throw new ApplicationException(string.Format("Failed to pair to {0}", connectionId));

            IAsciiTransportEnumerator classicEnumerator = _Manager.Enumerators
                .Where(t => t.Physical == PhysicalTransport.BluetoothClassic).FirstOrDefault();
            IEnumerable<IAsciiTransport> readers = await classicEnumerator?.ListAsciiTransportsAsync();

            IAsciiTransport transport =  readers?.Where(t =>t.DisplayInfoLine.Contains(address.ToString())).FirstOrDefault();
            return transport;
        }

        /// <summary>
        /// Both lifecycle calls do nothing while _Manager is null.
        /// </summary>
        public void OnPause()
        {
            if (_Manager != null)
                _Manager.OnPause();
        }

        public void OnResume(Android.Content.Context context)
        {
            if (_Manager != null)
                _Manager.OnResume(context);
        }
    }
}
