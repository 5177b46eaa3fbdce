/*
 * Device-specific barcode handler that reports the reader as unavailable. It answers the type and
 * settings-title queries like any other handler, reports no configuration change, and throws
 * BarcodeScannerNotSupportedException if a reader is still requested.
 */
using System;
using AldeLin.Barcode.Exceptions;
using AldeLin.Resources.Strings;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderHandlerDeviceSpecificNotAvailable : BarcodeReaderHandlerBase, IBarcodeReaderHandler
    {
        /// <summary>
        /// There is no reader to test and nothing to configure.
        /// </summary>
        public bool IsTestable
        {
            get { return false; }
        }

        public bool IsConfigurationChanged
        {
            get { return false; }
        }

        public override BarcodeReaderType Type 
        { 
            get 
            { 
                return BarcodeReaderType.DeviceSpecific; 
            } 
        }

        public override String SettingsTitle 
        { 
            get 
            { 
                return Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC; 
            } 
        }

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Not;
        }

        protected override BarcodeReaderBase CreateReaderReal()
        {
            // Availability is always Not, so callers that check availability first never reach
            // this throw.
            throw new BarcodeScannerNotSupportedException();
        }
    }
}
