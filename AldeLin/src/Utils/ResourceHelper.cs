/*
 * Marks image IDs that name a built-in resource by adding the "##RES##" prefix, tests for that
 * prefix and strips it again; for example "ICON" becomes "##RES##ICON" and back.
 */
using System;

namespace AldeLin.Utils
{
    // [##RES##PACKAGE_LOGO]
    // [##RES##name] -> db picture 
    public static class ResourceHelper
    {
        public const string RES_PREFIX = "##RES##";

        public static string CreateImageId(string imageName)
        {
            return RES_PREFIX + imageName;
        }

        public static bool IsResourceImage(string imageId)
        {
            return imageId.StartsWith(RES_PREFIX);
        }

        public static string GetImageName(string imageId)
        {
            return imageId.Substring(RES_PREFIX.Length);
        }
    }
}
