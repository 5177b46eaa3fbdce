/*
 * Shows the RFID device name and read tag content as editable strings.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public interface IRFIDTestSettingsView : IViewBase
    {
        string DeviceName { get; set; }
        string ReadTagContent { get; set; }
    }
}
