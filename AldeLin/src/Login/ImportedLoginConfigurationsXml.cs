using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AldeLin.Login
{
    /// <summary>
    /// Login configurations passed between devices as plain XML (a QR code or an imported file).
    /// </summary>
    [XmlRoot("ImportedLoginConfigurations", IsNullable = false)]
    public class ImportedLoginConfigurationsXml
    {
        [XmlElement("LoginConfiguration")]
        public List<LoginConfiguration> LoginConfiguration { get; set; }

        public ImportedLoginConfigurationsXml()
        {
            LoginConfiguration = new List<LoginConfiguration>();
        }

        public string ReadAsString()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(ImportedLoginConfigurationsXml)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static ImportedLoginConfigurationsXml ReadFrom(Stream stream)
        {
            return (ImportedLoginConfigurationsXml)new XmlSerializer(typeof(ImportedLoginConfigurationsXml)).Deserialize(new StreamReader(stream));
        }
    }
}
