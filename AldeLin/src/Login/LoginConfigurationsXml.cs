/*
 * Serializes a list of login configuration records to and from XML, optionally passing the bytes
 * through the AES helper on MNPlatform.Inst. WriteTo serializes into a memory buffer and hands it
 * to EncryptAES, or serializes straight into the target stream. ReadFrom always deserializes from
 * a buffered copy. With isEncryptionNeeded false, it still tries DecryptAES first; if that throws,
 * it logs the error and copies the raw bytes instead, so both encrypted and plain input can load.
 */
using AldeLin.Utils;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace AldeLin.Login
{
    [XmlRoot("LoginConfigurationsRoot", IsNullable = false)]
    public class LoginConfigurationsXml
    {
        /// <summary>
        /// WriteTo and ReadFrom pass the same IV and KEY, so reading mirrors writing.
        /// </summary>
        private static byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static byte[] KEY = {
                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                    };

        /// <summary>
        /// Items also use the element name "LoginConfigurations", so the XML nests elements of one
        /// name.
        /// </summary>
        [XmlArray("LoginConfigurations", IsNullable = false)]
        [XmlArrayItem(ElementName = "LoginConfigurations", Type = typeof(LoginConfigurationXml))]
        public List<LoginConfigurationXml> LoginConfigurations { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one creates no list, so the
        /// property stays null if the array element is absent.
        /// </summary>
        public LoginConfigurationsXml() { }

        public void WriteTo(Stream stream, bool isEncryptionNeeded)
        {
            var xmlSerializer = new XmlSerializer(typeof(LoginConfigurationsXml));
            using (var decrypted = new MemoryStream())
            {
                if (isEncryptionNeeded)
                {
                    // After serializing, the buffer sits at its end. Copying it via ToArray gives
                    // EncryptAES a stream positioned at 0 to read from.
                    xmlSerializer.Serialize(decrypted, this);
                    using (var memStream = new MemoryStream(decrypted.ToArray()))
                    {
                        MNPlatform.Inst.EncryptionHelper.EncryptAES(memStream, stream, IV, KEY);
                    }
                }
                else
                {
                    xmlSerializer.Serialize(stream, this);
                }
            }
        }


        public static LoginConfigurationsXml ReadFrom(Stream stream, bool isEncryptionNeeded)
        {
            using (var decryptedStream = new MemoryStream())
            {
                if (isEncryptionNeeded)
                {
                    MNPlatform.Inst.EncryptionHelper.DecryptAES(stream, decryptedStream, IV, KEY);
                }
                else
                {
                    try
                    {
                        // Stream.Length requires a seekable input. Reading starts wherever the
                        // stream is currently positioned.
                        byte[] buffer = new Byte[stream.Length];
                        stream.Read(buffer, 0, (int)stream.Length);
                        MemoryStream inputStream = new MemoryStream(buffer);
                        MNPlatform.Inst.EncryptionHelper.DecryptAES(inputStream, decryptedStream, IV, KEY);
                    }
                    catch (System.Exception ex)
                    {
                        Trace.LogError(ex);
                        // Both streams are rewound so the fallback copies the input from its start
                        // over any partial decrypted output.
                        decryptedStream.Seek(0, System.IO.SeekOrigin.Begin);
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        byte[] buffer = new Byte[stream.Length];
                        stream.Read(buffer, 0, (int)stream.Length);
                        decryptedStream.Write(buffer, 0, (int)stream.Length);
                    }

                }

                var xmlSerializer = new XmlSerializer(typeof(LoginConfigurationsXml));
                // decryptedStream is positioned at its end after writing. The ToArray copy lets
                // deserialization start at byte 0.
                using (var memStream = new MemoryStream(decryptedStream.ToArray()))
                {
                    return (LoginConfigurationsXml)xmlSerializer.Deserialize(memStream);
                }
            }
        }
    }

    public class LoginConfigurationXml : LoginConfiguration
    {
        public bool IsNotDeletable { get; set; }

        public string QueryId { get; set; }

        /// <summary>
        /// Copies the base configuration, then overrides ConfigurationName and sets QueryId.
        /// IsNotDeletable stays false.
        /// </summary>
        public LoginConfigurationXml(string configurationName, LoginConfiguration loginConfiguration, string queryId) : base(loginConfiguration)
        {
            ConfigurationName = configurationName;
            QueryId = queryId;
        }

        public LoginConfigurationXml() { }

        /// <summary>
        /// Copies the base fields, then the two properties this subclass adds.
        /// </summary>
        public LoginConfigurationXml(LoginConfigurationXml xml) : base(xml)
        {
            QueryId = xml.QueryId;
            IsNotDeletable = xml.IsNotDeletable;
        }
    }
}
