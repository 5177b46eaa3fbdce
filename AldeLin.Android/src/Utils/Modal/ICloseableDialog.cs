/*
 * Gives a dialog one parameterless CloseDialog method for callers to invoke.
 */
namespace AldeLin.Utils.Modal
{
    public interface ICloseableDialog
    {
        void CloseDialog();
    }
}
