/*
 * Wraps an AldeLinLicenseInfo together with device, user, server, instance, company and tenant
 * strings, as one settable record without logic.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class LicenseInfo
    {
        public AldeLin.Model.AldeLinConfiguration.AldeLinLicenseInfo AldeLinLicenseInfo { get; set; }
        public string DeviceID { get; set; }
        public string UserID { get; set; }
        public string Server { get; set; }
        public string Instance { get; set; }
        public string Company { get; set; }
        public string Tenant { get; set; }
    }
}
