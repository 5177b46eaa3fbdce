using System.IO;
using System.Linq;
using System.Text;
using AldeLin.Login;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The rule the QR share and its scan rest on: the configurations' text that the share encodes reads back
    /// through the import as the scanner hands it over (UTF-8 bytes), without the configuration's secrets.
    /// </summary>
    public class LoginModesTests
    {
        [Fact]
        public void TheSharedTextReadsBackThroughTheImportWithoutTheSecrets()
        {
            var config = new LoginConfiguration { ConfigurationName = "Main store", Server = "erp.example:7047", Instance = "ERP", Company = "ACME", Username = "ADMIN", Password = "Admin#2026", PIN = "2468" };
            var shared = config.Copy();
            shared.RemoveSensitveData();
            var xml = new ImportedLoginConfigurationsXml();
            xml.LoginConfiguration.Add(shared);

            var read = ImportedLoginConfigurationsXml.ReadFrom(new MemoryStream(Encoding.UTF8.GetBytes(xml.ReadAsString()))).LoginConfiguration.Single();

            Assert.Equal("Main store", read.ConfigurationName);
            Assert.Equal("erp.example:7047", read.Server);
            Assert.True(string.IsNullOrEmpty(read.Password));
            Assert.True(string.IsNullOrEmpty(read.PIN));
        }
    }
}
