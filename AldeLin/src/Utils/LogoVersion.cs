/*
 * Stores one integer per logo size and returns the one that matches a LogoSize value; a value
 * other than Small, Medium or Large reaches the end of the switch and throws.
 */
using System;

namespace AldeLin.Utils
{
    public class LogoVersion
    {
        public int Small { get; set; }

        public int Medium { get; set; }

        public int Large { get; set; }

        public int Get(LogoSize size)
        {
            switch(size)
            {
                case LogoSize.Small:
                    return Small;
                case LogoSize.Medium:
                    return Medium;
                case LogoSize.Large:
                    return Large;
            }
            throw new Exception("Invalid logo size: " + size.ToString());
        }
    }
}
