// Stand-in for Android.Provider.Settings.Secure: the device's Android id, which Android keeps per device and app
// signing key. Here it is the setting ALDELIN_ANDROID_ID, or else a fixed hex id made from this machine's name.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                string id = Environment.GetEnvironmentVariable("ALDELIN_ANDROID_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                using (var sha = SHA256.Create())
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 8).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
