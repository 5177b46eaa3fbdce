/*
 * Enumerates permission kinds with fixed integer values, with None as 0 and the default.
 */
namespace AldeLin.Utils
{
    public enum Permission
    {
        None = 0,
        Files = 1,
        Contact = 2,
        Call = 3,
        Location = 4,
        TakePicture = 5,
        Calendar = 6,
        BluetoothConnect = 7
    }
}
