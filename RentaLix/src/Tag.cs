/*
 * Converts SDK tag reports into this library's TagData, which exposes them through properties. The
 * internal constructor copies the tag ID, the PC value as a string, peak RSSI, phase, channel
 * index and seen count from the SDK object. The other properties return backing fields that this
 * class assigns nowhere, except CRC1, whose setter writes the CRC field. RFIDAccessOperationCode
 * pairs a settable name with an access operation code that has only a getter.
 */
using Com.Zebra.Rfid.Api3;
using System;

namespace RentaLix
{
    public class TagData
    {
        /// <summary>
        /// Copied from the SDK tag's TagID and returned by Id.
        /// </summary>
        private String id;
        private int firstSeenTime;
        private int lastSeenTime;
        /// <summary>
        /// Stored as the text produced by the PC value's ToString, so its format is whatever that
        /// method yields.
        /// </summary>
        private String pc;
        /// <summary>
        /// Peak RSSI, phase, channel index and seen count keep the SDK's short type unchanged.
        /// </summary>
        private short peakRSSI;
        private short phaseInfo;
        private short channelIndex;
        private short seenCount;
        private RFIDAccessOperationCode opCode;
        private bool operationSucceed;
        private String operationStatus;
        private MemoryBank memoryBank;
        private String memoryBankData;
        private String permaLockData;
        private int modifiedWordCount;
        private String getg2v2Result;
        private String getg2v2Response;
        private short antenaID;
        /// <summary>
        /// Backing field of CRC1, the only TagData property with a setter.
        /// </summary>
        private int CRC;
        private GEN2V2_OPERATION_CODE g2v2opcode;
        private int memoryBankDataAllocatedSize;
        private int memoryBankDataOffset;
        private SystemTime tagEventTimeStamp;
        private int tagIDAllocatedSize;
        private int XPC_W1;
        private int XPC_W2;
        private bool containsLocationInfo;

        /// <summary>
        /// Constructor, Map from the SDK's Tag Data to our own Tag Data
        /// </summary>
        /// <param name="tag"></param>
        internal TagData(Com.Zebra.Rfid.Api3.TagData tag)
        {
            // Only these six values are copied and the SDK object is not kept, so later changes to
            // it do not reach this instance.
            this.id = tag.TagID;
            // Converted to a string once here, rather than on each Pc read.
            this.pc = tag.PC.ToString();
            this.peakRSSI = tag.PeakRSSI;
            this.phaseInfo = tag.Phase;
            this.channelIndex = tag.ChannelIndex;
            this.seenCount = tag.TagSeenCount;            
        }

        /// <summary>
        /// Returns the ID copied at construction; nothing in this class changes it afterwards.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
        }

        public int FirstSeenTime
        {
            get
            {
                return firstSeenTime;
            }
        }

        public int LastSeenTime
        {
            get
            {
                return lastSeenTime;
            }
        }

        public string Pc
        {
            get
            {
                return pc;
            }
        }

        /// <summary>
        /// Peak signal strength as reported by the SDK, in its short form.
        /// </summary>
        public short PeakRSSI
        {
            get
            {
                return peakRSSI;
            }
        }

        public short PhaseInfo
        {
            get
            {
                return phaseInfo;
            }
        }

        public short ChannelIndex
        {
            get
            {
                return channelIndex;
            }
        }

        public short SeenCount
        {
            get
            {
                return seenCount;
            }
        }

        public RFIDAccessOperationCode OpCode
        {
            get
            {
                return opCode;
            }
        }

        public bool OperationSucceed
        {
            get
            {
                return operationSucceed;
            }
        }

        public string OperationStatus
        {
            get
            {
                return operationStatus;
            }
        }

        public MemoryBank MemoryBank
        {
            get
            {
                return memoryBank;
            }
        }

        public string MemoryBankData
        {
            get
            {
                return memoryBankData;
            }
        }

        public string PermaLockData
        {
            get
            {
                return permaLockData;
            }
        }

        public int ModifiedWordCount
        {
            get
            {
                return modifiedWordCount;
            }
        }

        public string Getg2v2Result
        {
            get
            {
                return getg2v2Result;
            }
        }

        public string Getg2v2Response
        {
            get
            {
                return getg2v2Response;
            }
        }

        public short AntenaID
        {
            get
            {
                return antenaID;
            }
        }

        /// <summary>
        /// Readable and writable, unlike the other properties; it reads and writes the CRC field
        /// directly.
        /// </summary>
        public int CRC1
        {
            get
            {
                return CRC;
            }
            set
            {
                this.CRC = value;
            }
        }

        public GEN2V2_OPERATION_CODE G2v2opcode
        {
            get
            {
                return g2v2opcode;
            }
        }

        public int MemoryBankDataAllocatedSize
        {
            get
            {
                return memoryBankDataAllocatedSize;
            }
        }

        public int MemoryBankDataOffset
        {
            get
            {
                return memoryBankDataOffset;
            }
        }

        public SystemTime TagEventTimeStamp
        {
            get
            {
                return tagEventTimeStamp;
            }
        }

        public int TagIDAllocatedSize
        {
            get
            {
                return tagIDAllocatedSize;
            }
        }

        /// <summary>
        /// Returns the XPC_W1 field; the companion XPC_W21 returns XPC_W2.
        /// </summary>
        public int XPC_W11
        {
            get
            {
                return XPC_W1;
            }
        }

        public int XPC_W21
        {
            get
            {
                return XPC_W2;
            }
        }

        public bool ContainsLocationInfo
        {
            get
            {
                return containsLocationInfo;
            }
        }
    }

    /// <summary>
    /// Holds a name and an AccessOperation code; no constructor fills either field.
    /// </summary>
    public class RFIDAccessOperationCode
    {
        private String name;
        private AccessOperation accessOperationCode;

        /// <summary>
        /// The name can be set by callers after construction.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Read-only; no member of this class assigns the backing field.
        /// </summary>
        public AccessOperation AccessOperationCode
        {
            get
            {
                return accessOperationCode;
            }
        }
    }
}
