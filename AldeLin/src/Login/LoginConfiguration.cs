using System;

namespace AldeLin.Login
{
    /// <summary>
    /// The settings of one login profile: where the ERP server is (server, instance, SSL, company,
    /// tenant), how the user signs in (user name and password, or Office 365) and which protocol
    /// is used (SOAP or OData). LoginConfigurationsXml stores them with the XmlSerializer, so
    /// every stored setting is a public read-write property.
    /// </summary>
    public class LoginConfiguration
    {
        /// <summary>
        /// The server of the demo profile (see LoginConfigurationHelper.GetDemoServerConfig).
        /// </summary>
        private const string DEMO_SERVER = "demo-server.example";

        /// <summary>
        /// A new profile starts from the default settings.
        /// </summary>
        public LoginConfiguration()
        {
            Username = Constants.USERNAME_DEFAULT_VALUE;
            Password = Constants.PASSWORD_DEFAULT_VALUE;
            Domain = Constants.DOMAIN_DEFAULT_VALUE;
            SSL = Constants.SSL_DEFAULT_VALUE;
            Instance = Constants.INSTANCE_DEFAULT_VALUE;
            CompanyId = Constants.COMPANY_ID_DEFAULT_VALUE;
            Server = Constants.SERVER_DEFAULT_VALUE;
            Language = Constants.LANGUAGE_DEFAULT_VALUE;
            Company = Constants.COMPANY_DEFAULT_VALUE;
            Tenant = Constants.TENANT_DEFAULT_VALUE;
            PIN = Constants.PIN_DEFAULT_VALUE;
            SavePassword = Constants.SAVE_PASSWORD_DEFAULT_VALUE;
        }

        public LoginConfiguration(LoginConfiguration other)
            : this(other.ConfigurationName, other.Username, other.Language, other.Server, other.Domain, other.Company,
                   other.CompanyId, other.Tenant, other.Instance, other.SSL, other.Password, other.SavePassword, other.PIN,
                   other.IsO365Auth, other.O365TenantID, other.O365AppID, other.O365RedirectUri, other.O365AppIDUri,
                   other.O365PIN, other.O365UserID, other.O365User, other.IsConnectionReuseDisabled, other.IsOData,
                   other.IsODataChecked, other.O365SecretKey)
        {
        }

        public LoginConfiguration(string configurationName, string username, string language, string server, string domain,
            string company, string companyId, string tenant, string instance, bool ssl, string password, bool savePassword,
            string pin, bool isO365Auth, string o365TenantID, string o365AppID, string o365RedirectUri, string o365AppIDUri,
            string o365PIN, string o365UserID, string o365User, bool isConnectionReuseDisabled, bool isOData,
            bool isODataChecked, string o365SecretKey)
        {
            ConfigurationName = configurationName;
            Username = username;
            Language = language;
            Server = server;
            Domain = domain;
            Company = company;
            CompanyId = companyId;
            Tenant = tenant;
            Instance = instance;
            SSL = ssl;
            Password = password;
            SavePassword = savePassword;
            PIN = pin;
            IsO365Auth = isO365Auth;
            O365TenantID = o365TenantID;
            O365AppID = o365AppID;
            O365RedirectUri = o365RedirectUri;
            O365AppIDUri = o365AppIDUri;
            O365PIN = o365PIN;
            O365UserID = o365UserID;
            O365User = o365User;
            IsConnectionReuseDisabled = isConnectionReuseDisabled;
            IsOData = isOData;
            IsODataChecked = isODataChecked;
            O365SecretKey = o365SecretKey;
        }

        public string ConfigurationName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public string PIN { get; set; }
        public string Language { get; set; }
        public string Server { get; set; }
        public string Instance { get; set; }
        public bool SSL { get; set; }
        public string Domain { get; set; }
        public string Company { get; set; }

        /// <summary>
        /// The id of the company on an OData server; null until the server has told it.
        /// </summary>
        public string CompanyId { get; set; }
        public string Tenant { get; set; }

        public bool IsO365Auth { get; set; }
        public string O365TenantID { get; set; }
        public string O365AppID { get; set; }
        public string O365RedirectUri { get; set; }
        public string O365AppIDUri { get; set; }
        public string O365PIN { get; set; }
        public string O365UserID { get; set; }
        public string O365User { get; set; }
        public string O365SecretKey { get; set; }

        public bool IsConnectionReuseDisabled { get; set; }
        public bool IsOData { get; set; }

        /// <summary>
        /// Set once the protocol of the server (SOAP or OData) has been checked.
        /// </summary>
        public bool IsODataChecked { get; set; }

        public bool IsConnectedToDemo
        {
            get { return Server == DEMO_SERVER; }
        }

        /// <summary>
        /// Identifies the server, instance and company (and the tenant, when asked) in file
        /// names, e.g. "server.example_AldeLin100_NUP_CRONUS Ltd".
        /// </summary>
        public string GetId(bool withTenant)
        {
            string id = string.Format("{0}_{1}_{2}", Server, Instance, Company);
            if (withTenant && !string.IsNullOrEmpty(Tenant))
            {
                id += "_" + Tenant;
            }
            return LoginConfigurationManager.GetDirectoryName(id);
        }

        public LoginConfiguration Copy()
        {
            return new LoginConfiguration(this);
        }

        /// <summary>
        /// Clears the secrets (password, PINs, secret key) before the profile leaves the device.
        /// </summary>
        public void RemoveSensitveData()
        {
            Password = string.Empty;
            PIN = string.Empty;
            O365PIN = string.Empty;
            O365SecretKey = string.Empty;
        }

        /// <summary>
        /// Compares every setting; the profile name only when withConfigurationName is set.
        /// </summary>
        public bool Equals(LoginConfiguration other, bool withConfigurationName)
        {
            if (other == null)
            {
                return false;
            }
            return (!withConfigurationName || Same(ConfigurationName, other.ConfigurationName)) &&
                   Same(Username, other.Username) &&
                   Same(Password, other.Password) &&
                   SavePassword == other.SavePassword &&
                   Same(PIN, other.PIN) &&
                   Same(Language, other.Language) &&
                   Same(Server, other.Server) &&
                   Same(Instance, other.Instance) &&
                   SSL == other.SSL &&
                   Same(Domain, other.Domain) &&
                   Same(Company, other.Company) &&
                   Same(CompanyId, other.CompanyId) &&
                   Same(Tenant, other.Tenant) &&
                   IsO365Auth == other.IsO365Auth &&
                   Same(O365TenantID, other.O365TenantID) &&
                   Same(O365AppID, other.O365AppID) &&
                   Same(O365RedirectUri, other.O365RedirectUri) &&
                   Same(O365AppIDUri, other.O365AppIDUri) &&
                   Same(O365PIN, other.O365PIN) &&
                   Same(O365UserID, other.O365UserID) &&
                   Same(O365User, other.O365User) &&
                   Same(O365SecretKey, other.O365SecretKey) &&
                   IsConnectionReuseDisabled == other.IsConnectionReuseDisabled &&
                   IsOData == other.IsOData &&
                   IsODataChecked == other.IsODataChecked;
        }

        /// <summary>
        /// A setting never given (null) is the same as an empty one: the stored file and the
        /// server's check give one where the other gives the other.
        /// </summary>
        private static bool Same(string a, string b)
        {
            return (a ?? string.Empty) == (b ?? string.Empty);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LoginConfiguration, true);
        }

        public override int GetHashCode()
        {
            return (ConfigurationName ?? string.Empty).GetHashCode() ^ (Server ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return ConfigurationName;
        }
    }
}
