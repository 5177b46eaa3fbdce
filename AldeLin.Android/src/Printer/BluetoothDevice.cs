/*
 * Holds a Bluetooth device's address and friendly name; its text form is the friendly name alone.
 */
namespace AldeLin.Printer
{    
    public class BluetoothDevice
    {
        public string Address { get; set; }
        public string FriendlyName { get; set; }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
