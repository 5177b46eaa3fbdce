/*
 * Six call kinds passed to server calls; BackgroundSync is zero and default.
 */
namespace AldeLin.WebService.Caller
{
    public enum ServerCallType
    {
        BackgroundSync,
        Logout,
        ConnectionCheck,
        GPSUpload,
        LicenceCheck,
        Normal
    }
}
