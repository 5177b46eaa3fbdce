// Stand-in for the TSL RFID SDK's transport manager (TechnologySolutions.Rfid.AsciiProtocol.Extensions):
// holds the enumerators and reports each transport's state changes.
using System;
using System.Collections.Generic;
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
            var transport = new StandInTransport(string.IsNullOrEmpty(name) ? "TSL-STANDIN" : name);
            transport.StateChanged += (s, e) => TransportChanged?.Invoke(this, new TransportStateChangedEventArgs(transport));
            Enumerators = new List<IAsciiTransportEnumerator> { new StandInTransportEnumerator(transport) };
        }

        public IEnumerable<IAsciiTransportEnumerator> Enumerators { get; }
    }
}
