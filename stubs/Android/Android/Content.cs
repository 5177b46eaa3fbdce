// Stand-in for Android.Content (part of Mono.Android): Context.
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
    }
}
