/*
 * Seven platform identifiers numbered from zero, making WinCE the default value.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public enum MNPlatformType
    {
        WinCE,
        WP,
        Win8,
        Portal,
        UWP,
        Android,
        iOS
    }
}
