/*
 * Row icon modes. The first shows the icon or keeps its place, and the default is ShowIconOrPlace.
 */
namespace AldeLin.List
{
    public enum ShowIconType
    {
        ShowIconOrPlace,
        ShowDisabledIconOrPlace,
        ShowPlace,
        Hide
    }
}
