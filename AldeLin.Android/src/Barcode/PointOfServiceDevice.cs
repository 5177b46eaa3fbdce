/*
 * Pairs a point-of-service device's changeable display name with an id fixed at construction.
 */
namespace AldeLin.Barcode
{
    public class PointOfServiceDevice
    {
        public string FriendlyName { get; set; }
        public string POSId { get; private set; }

        public PointOfServiceDevice(string friendlyName, string posId)
        {
            FriendlyName = friendlyName;
            POSId = posId;
        }
    }
}
