/*
 * Result of trying to set focus for barcode input; Set is 0.
 */
namespace AldeLin.Pages
{
    public enum BarcodeFocusSetResult
    {
        Set,
        NotSet,
        TurnedOff,
        Camera
    }
}
