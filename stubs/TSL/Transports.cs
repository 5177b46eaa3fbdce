// Stand-in for the TSL RFID SDK's transport types (TechnologySolutions.Rfid.AsciiProtocol.Transports):
// a connection to a reader and its state.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TechnologySolutions.Rfid.AsciiProtocol.Transports
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public enum PhysicalTransport
    {
        BluetoothClassic,
        BluetoothLE
    }

    public enum EnumerationState
    {
        Idle,
        Working,
        Stopped
    }

    public interface IAsciiTransport
    {
        string Id { get; }
        string DisplayName { get; }
        /// <summary>
        /// One line naming the reader and its address.
        /// </summary>
        string DisplayInfoLine { get; }
        ConnectionState State { get; }
        Task ConnectAsync();
        void Disconnect();
    }

    /// <summary>
    /// Lists the transports (readers) that can be reached.
    /// </summary>
    public interface IAsciiTransportEnumerator
    {
        EnumerationState State { get; }
        PhysicalTransport Physical { get; }
        void Start();
        void Stop();
        Task<IEnumerable<IAsciiTransport>> ListAsciiTransportsAsync();
    }

    public class TransportStateChangedEventArgs : EventArgs
    {
        public TransportStateChangedEventArgs(IAsciiTransport transport)
        {
            Transport = transport;
        }

        public IAsciiTransport Transport { get; }
    }
}
