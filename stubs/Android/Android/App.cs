// Stand-in for Android.App (part of Mono.Android): the application object and its Context.
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : Android.Content.Context
    {
        static Android.Content.Context context;

        /// <summary>The application's context (one per process).</summary>
        public static Android.Content.Context Context => context ?? (context = new Application());
    }
}
