/*
 * Two enums: navigation mode with fixed values zero to three, and orientation including None.
 */
namespace AldeLin.ViewModelController
{
    public enum MNNavigationMode
    {
        New = 0,
        Back = 1,
        Forward = 2,
        Refresh = 3
    }

    public enum MNOrientation
    {
        None,
        Landscape,
        Portrait
    }
}
