/*
 * Global shortcut actions, from Ok, Cancel and the arrow keys to scanning and Lock; Ok is 0.
 */
namespace AldeLin.Shortcut
{
    public enum GlobalShortcut
    {
        Ok,
        Cancel,
        Up,
        Down,
        Right,
        Left,
        FirstExtraAction,
        SecondExtraAction,
        Reset,
        Current,
        Clear,
        StartScan,
        NextBarcodeField,
        BarcodePrefixFirstCharacter,
        Lock
    }
}
