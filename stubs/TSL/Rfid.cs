// Stand-in for the TSL RFID SDK's reader model (TechnologySolutions.Rfid): the reader, its inventory and
// find-tag operations, tag filters and the events they raise.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TechnologySolutions.Rfid
{
    [Flags]
    public enum TagFields
    {
        None = 0,
        Meta = 1,
        Epc = 2
    }

    public enum ReaderOperationState
    {
        Disabled,
        Enabled,
        Running
    }

    public interface IReader
    {
        bool IsConnected { get; }
        string SerialNumber { get; }
        T OperationOfType<T>() where T : class;
    }

    public interface IReaderOperationInventory
    {
        TagFilter Filter { get; set; }
        event EventHandler<TranspondersEventArgs> TranspondersReceived;
        event EventHandler<ReaderOperationEventArgs> StateChanged;
        Task EnableAsync();
        Task DisableAsync();
    }

    public interface IReaderOperationFindTag
    {
        TagFilter Filter { get; set; }
        event EventHandler<TagFoundEventArgs> TagFindUpdate;
        Task EnableAsync();
        Task DisableAsync();
    }

    /// <summary>
    /// Which tags an operation looks at (an EPC, or all) and what it reports of them.
    /// </summary>
    public class TagFilter
    {
        public string Epc { get; private set; }
        public int? Power { get; private set; }
        public TagFields Fields { get; private set; }

        public static TagFilter All()
        {
            return new TagFilter();
        }

        public static TagFilter ForEpc(string epc)
        {
            return new TagFilter { Epc = epc };
        }

        public TagFilter AtPower(int? power)
        {
            Power = power;
            return this;
        }

        public TagFilter Report(TagFields fields)
        {
            Fields = fields;
            return this;
        }

        public bool Matches(Transponder transponder)
        {
            return Epc == null || string.Equals(Epc, transponder.Epc, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Transponder
    {
        public Transponder(string epc, int rssi)
        {
            Epc = epc;
            Rssi = rssi;
            // -90 dBm and weaker reads as 0 %, -30 dBm and stronger as 100 %.
            RssiPercent = Math.Max(0, Math.Min(100, (rssi + 90) * 100 / 60));
        }

        public string Epc { get; }
        public int? Rssi { get; }
        public int? RssiPercent { get; }
    }

    public class TranspondersEventArgs : EventArgs
    {
        public TranspondersEventArgs(IEnumerable<Transponder> transponders)
        {
            Transponders = transponders;
        }

        public IEnumerable<Transponder> Transponders { get; }
    }

    public class TagFoundEventArgs : EventArgs
    {
        public TagFoundEventArgs(int rssiPercent)
        {
            RssiPercent = rssiPercent;
        }

        public int RssiPercent { get; }
    }

    public class ReaderOperationEventArgs : EventArgs
    {
        public ReaderOperationEventArgs(ReaderOperationState state)
        {
            State = state;
        }

        public ReaderOperationState State { get; }
    }
}
