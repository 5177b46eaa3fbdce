/*
 * Three modal dialog styles; Basic is zero and therefore the default.
 */
namespace AldeLin.Utils.Modal
{
    public enum ModalDialogStyle
    {
        Basic,
        AldeLinLightBlue,
        AldeLinBlue
    }
}
