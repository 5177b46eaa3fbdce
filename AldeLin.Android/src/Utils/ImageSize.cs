/*
 * Three image sizes numbered from zero, so Normal is the default.
 */
#region Imports

using System;

#endregion Imports

namespace AldeLin.Utils
{
    public enum ImageSize
    {
        Normal,
        Double,
        Triple
    }
}
