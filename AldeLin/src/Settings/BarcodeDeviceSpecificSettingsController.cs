/*
 * Controller for the device-specific barcode settings view; it only passes the view to
 * ControllerBase and keeps it in _View.
 */
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class BarcodeDeviceSpecificSettingsController : ControllerBase
    {
        IBarcodeDeviceSpecificSettingsView _View;

        public BarcodeDeviceSpecificSettingsController(IBarcodeDeviceSpecificSettingsView view) : base(view)
        {
            _View = view;
        }
    }
}
