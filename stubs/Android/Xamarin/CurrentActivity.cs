// Stand-in for Plugin.CurrentActivity: the activity in front, which the host runner (Android.App.ActivityHost) sets.
using Android.App;
using Android.Content;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public Context AppContext => Application.Context;
            /// <summary>
            /// Empty here; the plugin registers lifecycle callbacks that keep Activity current.
            /// </summary>
            public void Init(Application application) { }
        }
    }
}
