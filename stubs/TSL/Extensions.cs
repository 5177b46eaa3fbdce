// Stand-in for the TSL RFID SDK's transport manager (TechnologySolutions.Rfid.AsciiProtocol.Extensions):
// holds the enumerators, reports each transport's state changes and pairs with the stand-in device.
using System;
using System.Collections.Generic;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions.BluetoothLE;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions.Classic;
using TechnologySolutions.Rfid.AsciiProtocol.Platforms;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;

namespace TechnologySolutions.Rfid.AsciiProtocol.Extensions
{
    public class AsciiTransportsManager
    {
        public event EventHandler<TransportStateChangedEventArgs> TransportChanged;

        public AsciiTransportsManager()
        {
            string name = Environment.GetEnvironmentVariable("ALDELIN_TSL_DEVICE");
            string address = Environment.GetEnvironmentVariable("ALDELIN_TSL_DEVICE_ADDRESS");
            var transport = new StandInTransport(string.IsNullOrEmpty(name) ? "TSL-STANDIN" : name,
                BluetoothAddress.Parse(string.IsNullOrEmpty(address) ? "00:00:00:00:00:01" : address).ToString());
            transport.StateChanged += (s, e) => TransportChanged?.Invoke(this, new TransportStateChangedEventArgs(transport));
            Enumerators = new List<IAsciiTransportEnumerator> { new StandInTransportEnumerator(transport) };
            BluetoothSecurity = new StandInBluetoothSecurity(transport);
        }

        public IEnumerable<IAsciiTransportEnumerator> Enumerators { get; }
        public IBluetoothSecurity BluetoothSecurity { get; }

        /// <summary>
        /// The host's activity lifecycle. The stand-in watches no radio, so there is nothing to pause
        /// or resume.
        /// </summary>
        public void OnPause()
        {
        }

        public void OnResume(object context)
        {
        }

        private class StandInBluetoothSecurity : IBluetoothSecurity
        {
            private readonly IAsciiTransport _Device;

            public StandInBluetoothSecurity(IAsciiTransport device)
            {
                _Device = device;
            }

            /// <summary>
            /// Only the stand-in device is in range, so only its address pairs.
            /// </summary>
            public System.Threading.Tasks.Task<bool> PairAsync(BluetoothAddress address)
            {
                return System.Threading.Tasks.Task.FromResult(address.ToString() == _Device.Id);
            }
        }
    }
}
