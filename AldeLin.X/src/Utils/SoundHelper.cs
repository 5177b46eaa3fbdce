using AldeLin.Settings;
using System;

namespace AldeLin.Utils
{
    /// <summary>
    /// Plays the notification sound for a success, an error or a message. No sound files ship with
    /// the app, so every type is the device's beep.
    /// </summary>
    public class SoundHelper
    {
        public void PlaySound(SoundType soundType)
        {
            try
            {
                Console.Beep();
            }
            catch (Exception exc)
            {
                // A device without a sound output must not stop the work that asked for the sound.
                Trace.LogError(exc);
            }
        }
    }
}
