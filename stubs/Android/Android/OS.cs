// Stand-in for Android.OS (part of Mono.Android): Bundle, the saved state an activity is given.
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
