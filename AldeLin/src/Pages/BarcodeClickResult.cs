/*
 * Result of a barcode click: nothing, a camera scan or the device scanner.
 */
namespace AldeLin.Pages
{
    public enum BarcodeClickResult
    {
        None, 
        Camera,
        Device
    }
}
