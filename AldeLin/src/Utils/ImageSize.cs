using System;

namespace AldeLin.Utils
{
    /// <summary>
    /// Names three image sizes: Normal, Double and Triple, valued zero to two.
    /// </summary>
    public enum ImageSize
    {
        Normal,
        Double,
        Triple
    }
}
