/*
 * Defines a named RGB colour record used by the theme code and a holder of three integer logo
 * values chosen by size. Get maps a size to its matching property and throws for any value outside
 * Small, Medium and Large.
 */
using System;

namespace AldeLin.Utils
{
    public class MNThemeColor
    {
        public ColorArea Name { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        public override string ToString()
        {
            return String.Format("{0}: R: {1}, G= {2}, B: {3}", Name, R, G, B);
        }
    }

    public class LogoVersion
    {
        public int Small { get; set; }
        public int Medium { get; set; }
        public int Large { get; set; }

        public int Get(LogoSize size)
        {
            switch (size)
            {
                case LogoSize.Small:
                    return Small;
                case LogoSize.Medium:
                    return Medium;
                case LogoSize.Large:
                    return Large;

                default:
                    throw new Exception("Invalid logo size: " + size);
            }
        }
    }
}
