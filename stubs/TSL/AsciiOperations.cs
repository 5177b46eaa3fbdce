// Stand-in for the TSL RFID SDK's ASCII reader (TechnologySolutions.Rfid.AsciiOperations): a reader on a
// transport, with an inventory and a find-tag operation. Enabling an operation runs one round over the tags
// in the stand-in device's field (see Platforms.cs for where they come from); so does the stand-in device's trigger
// while the inventory is enabled (running until the trigger's release).
using System;
using System.Linq;
using System.Threading.Tasks;
using TechnologySolutions.Rfid.AsciiProtocol.Platforms;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;

namespace TechnologySolutions.Rfid.AsciiOperations
{
    public class AsciiReader : IReader
    {
        private readonly InventoryOperation _Inventory;
        private readonly FindTagOperation _FindTag;

        public AsciiReader()
        {
            _Inventory = new InventoryOperation(this);
            _FindTag = new FindTagOperation(this);
        }

        public IAsciiTransport ActiveTransport { get; private set; }
        public string SerialNumber { get; private set; }
        public bool IsConnected { get { return ActiveTransport != null && ActiveTransport.State == ConnectionState.Connected; } }

        public void AddTransport(IAsciiTransport transport)
        {
            ActiveTransport = transport;
        }

        /// <summary>
        /// Asks the connected device for its identity; with no connected device the serial number is empty.
        /// </summary>
        public Task RefreshAsync()
        {
            SerialNumber = IsConnected ? (ActiveTransport as StandInTransport)?.SerialNumber : null;
            return Task.CompletedTask;
        }

        public async Task DisconnectAsync()
        {
            await _Inventory.DisableAsync();
            await _FindTag.DisableAsync();
            ActiveTransport?.Disconnect();
        }

        public T OperationOfType<T>() where T : class
        {
            return (_Inventory as T) ?? (_FindTag as T);
        }

        private class InventoryOperation : IReaderOperationInventory
        {
            private readonly AsciiReader _Reader;
            private ReaderOperationState _State = ReaderOperationState.Disabled;

            public InventoryOperation(AsciiReader reader)
            {
                _Reader = reader;
                StandInTransport.Trigger += pressed =>
                {
                    if (pressed && _State == ReaderOperationState.Enabled && _Reader.IsConnected)
                        Read();
                    else if (!pressed && _State == ReaderOperationState.Running)
                        SetState(ReaderOperationState.Enabled);
                };
            }

            public TagFilter Filter { get; set; }
            public event EventHandler<TranspondersEventArgs> TranspondersReceived;
            public event EventHandler<ReaderOperationEventArgs> StateChanged;

            public Task EnableAsync()
            {
                if (!_Reader.IsConnected)
                    throw new InvalidOperationException("The reader is not connected");

                Read();
                SetState(ReaderOperationState.Enabled);
                return Task.CompletedTask;
            }

            private void Read()
            {
                SetState(ReaderOperationState.Running);
                var filter = Filter ?? TagFilter.All();
                var tags = StandInTransport.ReadTags().Where(filter.Matches).ToList();
                if (tags.Count > 0)
                    TranspondersReceived?.Invoke(this, new TranspondersEventArgs(tags));
            }

            public Task DisableAsync()
            {
                if (_State != ReaderOperationState.Disabled)
                    SetState(ReaderOperationState.Disabled);
                return Task.CompletedTask;
            }

            private void SetState(ReaderOperationState state)
            {
                _State = state;
                StateChanged?.Invoke(this, new ReaderOperationEventArgs(state));
            }
        }

        private class FindTagOperation : IReaderOperationFindTag
        {
            private readonly AsciiReader _Reader;

            public FindTagOperation(AsciiReader reader)
            {
                _Reader = reader;
            }

            public TagFilter Filter { get; set; }
            public event EventHandler<TagFoundEventArgs> TagFindUpdate;

            /// <summary>
            /// Reports how near the searched tag is, when it is in the field.
            /// </summary>
            public Task EnableAsync()
            {
                if (!_Reader.IsConnected)
                    throw new InvalidOperationException("The reader is not connected");

                var filter = Filter ?? TagFilter.All();
                // Here one report is made when the operation is enabled, from the first matching
                // tag in the field. Nothing further comes until EnableAsync runs again, so
                // DisableAsync has nothing to stop.
                var tag = StandInTransport.ReadTags().FirstOrDefault(filter.Matches);
                if (tag != null)
                    TagFindUpdate?.Invoke(this, new TagFoundEventArgs(tag.RssiPercent.Value));
                return Task.CompletedTask;
            }

            public Task DisableAsync()
            {
                return Task.CompletedTask;
            }
        }
    }
}
