/*
 * Escapes text for use as XML character content, returning an empty string for null or empty
 * input.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace AldeLin.Utils
{
    public static class XmlHelper
    {
        public static string EncodeString(string stringToEncode)
        {
            if (string.IsNullOrEmpty(stringToEncode))
                return "";

            var encodedStringBuilder = new StringBuilder(stringToEncode.Length);
            // Auto conformance allows writing bare text with no root element. With CheckCharacters
            // off, characters invalid in XML are written through instead of throwing.
            using (var writer = XmlWriter.Create(encodedStringBuilder,
                new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Auto,
                    CheckCharacters = false
                }))
            {
                writer.WriteString(stringToEncode);
            }
            return encodedStringBuilder.ToString();
        }
    }
}
