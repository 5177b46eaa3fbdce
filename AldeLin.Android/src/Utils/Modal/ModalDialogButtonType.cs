/*
 * Ten modal dialog button kinds numbered from zero; OK is default.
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
        Other
    }
}
