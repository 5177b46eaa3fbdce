namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// A dialog that can be closed through one CloseDialog call.
    /// </summary>
    public interface ICloseableDialog
    {
        void CloseDialog();
    }
}
