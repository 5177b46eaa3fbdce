/*
 * Plain bag of license and version strings; no value is checked, parsed or renamed from its JSON
 * key.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinLicenseInfo
    {
        public string SerialNo { get; set; }
        public string ActiveDeviceNo { get; set; }
        public string LicenseKey { get; set; }
        public string PartnerSerialNo { get; set; }
        public string PartnerLicenseKey { get; set; }
        public string AddonVersion { get; set; }
        public string NAVVersion { get; set; }
    }
}
