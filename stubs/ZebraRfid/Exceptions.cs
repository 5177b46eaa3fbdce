// Stand-in for the exceptions of the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3).
using System;

namespace Com.Zebra.Rfid.Api3
{
    /// <summary>A call the reader's state does not allow (for example, an operation on a reader that is not connected).</summary>
    public class InvalidUsageException : Exception
    {
        public InvalidUsageException(string message) : base(message) { }
    }

    public class OperationFailureException : Exception
    {
        public OperationFailureException(RFIDResults results, string message)
            : base(message)
        {
            Results = results;
        }

        public RFIDResults Results { get; }
    }
}
