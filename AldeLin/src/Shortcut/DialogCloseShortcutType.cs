/*
 * Names the ways a shortcut can close a dialog.
 */
namespace AldeLin.Shortcut
{
    public enum DialogCloseShortcutType
    {
        Ok,
        Cancel,
        Reset,
        None,
        /// <summary>
        /// Alias with the same underlying value as Ok.
        /// </summary>
        OK = Ok
    }
}
