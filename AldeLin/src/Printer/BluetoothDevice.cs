/*
 * Holds a Bluetooth device's address and display name; ToString returns only the name, so list
 * displays show it.
 */
namespace AldeLin.Printer
{
    public class BluetoothDevice
    {
        #region Properties
        public string Address { get; set; }
        public string FriendlyName { get; set; }
        #endregion
        #region Methods
        public override string ToString()
        {
            return FriendlyName;
        }
        #endregion
    }
}
