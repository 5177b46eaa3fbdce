/*
 * Handler that creates Android TSL readers and passes its _NewDeviceAppeared callback to each one.
 */
namespace AldeLin.RFID
{
    public class RFIDReaderTSLHandlerAndroid : RFIDReaderTSLHandlerBase
	{
		protected override AldeLin.Barcode.BarcodeReaderBase CreateReaderReal(Settings.RFIDDeviceSettings settings)
		{
            return new RFIDReaderTSLAndroid(settings, _NewDeviceAppeared);
		}
	}
}
