/*
 * Device-specific barcode settings held as three editable strings.
 */
namespace AldeLin.Settings
{
    public interface IBarcodeDeviceSpecificSettingsView : IViewBase
    {
        string Action { get; set; }
        string Category { get; set; }
        string DataID { get; set; }
    }
}
