// Stand-in for Microsoft.WindowsCE.Forms.SystemSettings and WinCEPlatform (.NET Compact Framework): the
// device's platform. This machine is no Windows CE device; it reports a Pocket PC, whose dialogs keep
// their own size instead of filling the screen.
namespace Microsoft.WindowsCE.Forms
{
    public enum WinCEPlatform
    {
        WinCEGeneric = 0,
        PocketPC = 1,
        Smartphone = 2
    }

    public static class SystemSettings
    {
        public static WinCEPlatform Platform
        {
            get { return WinCEPlatform.PocketPC; }
        }
    }
}
