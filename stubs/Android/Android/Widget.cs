// Stand-in for Android.Widget (part of Mono.Android): ToastLength.
namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}
