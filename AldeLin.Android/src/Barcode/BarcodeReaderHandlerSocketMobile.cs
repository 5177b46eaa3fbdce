/*
 * Handler for the SocketMobile reader type, shown as "SocketMobile" in settings; it ignores its
 * settings object and builds a fresh BarcodeReaderSocketMobile.
 */
using System;

namespace AldeLin.Barcode
{
    public class BarcodeReaderHandlerSocketMobile : BarcodeReaderHandlerDeviceBase<object>
    {
        public override BarcodeReaderType Type => BarcodeReaderType.SocketMobile;
        public override string SettingsTitle => "SocketMobile";
        protected override BarcodeReaderBase CreateReaderReal(object settings)
        {
            return new BarcodeReaderSocketMobile();
        }
    }
    
}
