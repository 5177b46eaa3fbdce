/*
 * Shares one icon factory, built from MNPlatform.Inst on first read of Instance unless SetInstance
 * supplied one first.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Utils.UI
{
    public class IconFactory
    {
        public static IIconFactory Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = MNPlatform.Inst.CreateIconFactory();
                }
                return __Instance;
            }
        }

        /// <summary>
        /// Passing null makes the next Instance read build a new one.
        /// </summary>
        public static void SetInstance(IIconFactory instance)
        {
            __Instance = instance;
        }

        static private IIconFactory __Instance;
    }
}
