/*
 * Two navigation view kinds; Pages is zero and so the default.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public enum NavigationViewType
    {
        Pages,
        Map
    }
}
