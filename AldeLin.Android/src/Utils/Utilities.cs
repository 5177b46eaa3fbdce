/*
 * Reports whether the current platform type is Android or iOS.
 */
namespace AldeLin.Utils
{
    public static class Utilities
    {
        public static bool IsXamarin()
        {
            return MNPlatform.Inst.PlatformType == MNPlatformType.Android || MNPlatform.Inst.PlatformType == MNPlatformType.iOS;
        }
    }
}
