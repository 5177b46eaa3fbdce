/*
 * Enum of platform kinds, numbered from zero in declared order.
 */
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
        iOS,
        WinMobile,
        Phone,
        Desktop
    }
}
