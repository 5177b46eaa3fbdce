/*
 * Four modal dialog sizes; Normal is zero and therefore the default.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils.Modal
{
    public enum ModalDialogSize
    {
        Normal,
        FullHeight,
        FullWidth,
        FullScreen
    }
}
