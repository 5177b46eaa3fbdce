/*
 * Controller for the device-specific barcode settings view; it only hands the view to
 * ControllerBase and keeps a reference to it.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class BarcodeDeviceSpecificSettingsController : ControllerBase
    {
        private IBarcodeDeviceSpecificSettingsView _View;
        
        public BarcodeDeviceSpecificSettingsController(IBarcodeDeviceSpecificSettingsView view)
            : base(view)
        {
            _View = view;
        }
    }
}
