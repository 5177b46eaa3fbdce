/*
 * Keeps the device from idling into sleep while any caller holds a request. DisableDeviceSleep and
 * EnableDeviceSleep share one count, and while it is above zero a timer resets the system idle
 * timer every ten seconds, so calls are meant to come in pairs.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AldeLin.Utils
{
    public static class DeviceWaker
    {
        private static int nDisableSleepCalls = 0;
        private static Timer preventSleepTimer;
        
        [DllImport("CoreDll.dll")]
        public static extern void SystemIdleTimerReset();

        public static void DisableDeviceSleep()
        {
            nDisableSleepCalls++;
            // Only the first of nested requests starts the timer. Its due time of 0 pokes the
            // device at once, then every 10,000 ms.
            if (nDisableSleepCalls == 1)
            {
                preventSleepTimer = new Timer(PokeDeviceToKeepAwake, null, 0, 10 * 1000);
            }
        }

        public static void EnableDeviceSleep()
        {
            nDisableSleepCalls--;
            // After two Disable calls, the first Enable leaves the count at 1 and the timer
            // running. The second brings it to 0 and disposes the timer.
            if (nDisableSleepCalls == 0 && preventSleepTimer != null)
            {
                preventSleepTimer.Dispose();
                preventSleepTimer = null;
            }
        }

        private static void PokeDeviceToKeepAwake(object extra)
        {
            // Failures from the native call are swallowed, so the timer callback never throws on
            // its thread.
            try
            {
                SystemIdleTimerReset();
            }
            catch (Exception)
            { }
        }

    }
}
