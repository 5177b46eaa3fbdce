/*
 * Tells design time from run time by checking how the full name of the assembly that defines Int32
 * ends. Each method compares against its own fixed suffix, so both can return false.
 */
using System;
using System.Reflection;

namespace HomeItemsDataSetUtil
{
    public class DesignerUtil
    {
        public static bool IsDesignTime()
        {
            Assembly ipm = typeof(Int32).Assembly;
            if (ipm != null && ipm.FullName.ToUpper().EndsWith("B77A5C561934E089"))
            {
                return true;
            }
            return false;
        }

        public static bool IsRunTime()
        {
            Assembly ipm = typeof(Int32).Assembly;
            if (ipm != null && ipm.FullName.ToUpper().EndsWith("969DB8053D3322AC"))
            {
                //RunTime
                return true;
            }
            return false;
        }
    }
}
