/*
 * Fixes the type to RFID, leaves the RFID reader subtype abstract, and defaults locate mode to
 * unavailable.
 */
using AldeLin.Barcode;
using System;

namespace AldeLin.RFID
{
    public abstract class BarcodeReaderHandlerRFIDBase : BarcodeReaderHandlerDeviceBase
    {
        public abstract RFIDReaderType RFIDType { get; }
        public override BarcodeReaderType Type => BarcodeReaderType.RFID;
        public virtual bool IsRFIDLocateModeAvailable => false;
    }
}
