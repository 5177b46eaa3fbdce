/*
 * Three enums describing a modal dialog: its button kinds, size and visual style. None set
 * explicit values, so each starts at zero in declaration order.
 */
namespace AldeLin.Utils.Modal
{
    public enum ModalDialogButtonType
    {
        OK,
        Cancel,
        BarcodeCancel,
        Yes,
        No,
        Apply,
        Close,
        Reset,
        Now,
        Other,
        Hamburger
    }

    public enum ModalDialogSize
    {
        Normal,
        FullHeight,
        FullWidth,
        FullScreen,
        NormalHighForward
    }

    public enum ModalDialogStyle
    {
        Basic,
        AldeLinLightBlue,
        AldeLinBlue
    }
}
