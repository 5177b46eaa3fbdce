/*
 * Escapes text as XML element content through an XmlWriter; null or empty input gives "".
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

            StringBuilder sb = new StringBuilder(stringToEncode.Length);
            // Auto conformance allows writing a bare text fragment without a root element. For
            // example, "a<b" becomes "a&lt;b".
            using (var textWriter = XmlWriter.Create(sb, new XmlWriterSettings { CheckCharacters = false, ConformanceLevel = ConformanceLevel.Auto }))
            {
                textWriter.WriteString(stringToEncode);
            }
            return sb.ToString();
        }
    }
}
