/*
 * Lists orientation choices as sequential values from Portrait as 0 to All as 3.
 */
namespace AldeLin.Common.ViewModelController
{
    public enum InterfaceOrientationMask
    {
        Portrait = 0,
        PortraitUpsideDown = 1,
        Landscape = 2,
        All = 3,
    }
}
