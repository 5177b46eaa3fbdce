/*
 * Carries a device identifier and a query identifier as two settable strings.
 */
namespace AldeLin.Synchronization
{
    public class ClientInfo
    {
        public string DeviceId { get; set; }
        public string QueryId { get; set; }
    }
}
