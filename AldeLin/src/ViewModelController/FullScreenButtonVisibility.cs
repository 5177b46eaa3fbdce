/*
 * Full-screen button state: unsupported, or supported and either visible or hidden.
 */
namespace AldeLin.ViewModelController
{
    public enum FullScreenButtonVisibility
    {
        NotSupported,
        Visible,
        Hidden
    }
}
