// Stand-in for Google Play services' availability check (Android.Gms.Common). Google Play services are not
// installed on this host, so every check reports them missing, which the user could resolve by installing them.
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.ServiceMissing;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing;
        }

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}
