/*
 * Platform and settings helpers: detecting Android or iOS, playing sounds only when the logged-in
 * user has enabled them, and checking full-screen support.
 */
using AldeLin.Settings;

namespace AldeLin.Utils
{
    public static class Utilities
    {
        public static bool IsXamarin()
        {
            return MNPlatform.Inst.PlatformType == MNPlatformType.Android || MNPlatform.Inst.PlatformType == MNPlatformType.iOS;
        }

        /// <summary>
        /// Without a session nothing plays. Success, Error and Message sounds each need their
        /// per-login setting to be true, and these default to false. Any other sound type plays
        /// unconditionally.
        /// </summary>
        public static void PlaySound(SoundType soundType)
        {
            if (SessionManager.Instance == null)
                return;

            switch (soundType)
            {
                case SoundType.Success:
                    if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnSuccess", false))
                        return;
                    break;

                case SoundType.Error:
                    if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnError", false))
                        return;
                    break;

                case SoundType.Message:
                    if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnMessage", false))
                        return;
                    break;
            }

            MNPlatform.Inst.PlaySound(soundType);
        }

        public static bool IsFullScreenSupported
        {
            // Phones report false even when the platform supports full screen.
            get { return MNPlatform.Inst.PlatformBehavior.IsFullScreenSupported && !MNPlatform.Inst.PlatformBehavior.IsPhone; }
        }
    }
}
