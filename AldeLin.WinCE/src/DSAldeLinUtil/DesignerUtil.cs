/*
 * Tells design time from run time by checking which fixed hex suffix ends the full name of the
 * assembly that defines int.
 */
using System;
using System.Reflection;

namespace DSAldeLinUtil
{
    public class DesignerUtil
    {
        public static bool IsDesignTime()
        {
            Assembly asm = typeof(int).Assembly;
            // The full name is upper-cased before comparing, so case does not matter; when neither
            // suffix matches, both methods return false.
            if (asm != null && asm.FullName.ToUpper().EndsWith("B77A5C561934E089"))
            {
                return true;
            }
            return false;
        }

        public static bool IsRunTime()
        {
            Assembly asm = typeof(int).Assembly;
            if (asm != null && asm.FullName.ToUpper().EndsWith("969DB8053D3322AC"))
            {
                return true;
            }
            return false;
        }
    }
}
