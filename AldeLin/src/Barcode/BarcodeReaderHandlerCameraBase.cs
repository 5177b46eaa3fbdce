/*
 * Fixes the reader type to Camera and its settings title to a localized camera-mode string.
 */
using AldeLin.Resources.Strings;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerCameraBase : BarcodeReaderHandlerBase
    {
        public override BarcodeReaderType Type => BarcodeReaderType.Camera;
        public override string SettingsTitle => Strings.BARCODE_MODE_CAMERA;        
    }
}
