// The host's part of the Android start: the activity manager stand-in creates MainActivity, runs its lifecycle
// (OnCreate, OnStart, OnResume) and the screen stand-in prints what it shows.
using System;
using Android.App;

namespace AndroidStart
{
    public static class Program
    {
        public static void Main()
        {
            ActivityHost.Launch<AldeLin.MainActivity>();
            // the work the start posted to the UI thread (the login page's loading) runs before the screen is read
            Screen.WaitFor(() => false, 2000);
            Console.Write(Screen.Dump());
            ActivityHost.Shutdown();
        }
    }
}
