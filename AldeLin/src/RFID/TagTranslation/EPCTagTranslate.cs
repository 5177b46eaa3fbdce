using System;
using System.Collections.Generic;
using AldeLin.RFID.TagTranslation.Schemas;

namespace AldeLin.RFID.TagTranslation
{
    /// <summary>
    /// Picks the EPC schema by the tag's header byte (EPC Tag Data Standard) and parses the tag
    /// with it: the result is the tag URI and the GS1 element string. A tag with another header
    /// gives two nulls.
    /// </summary>
    public static class EPCTagTranslate
    {
        private static Schema GetSchema(string hexa)
        {
            if (hexa == null || hexa.Length < 2)
                return null;

            switch (hexa.Substring(0, 2).ToUpperInvariant())
            {
                case "30": return new SGTIN();
                case "31": return new SSCC();
                case "32": return new SGLN();
                case "36": return new SGTIN198();
                case "39": return new SGLN195();
                case "3F": return new SGCN();
                default: return null;
            }
        }

        public static KeyValuePair<string, string> ParseEPCTag(string hexa)
        {
            Schema schema = GetSchema(hexa);
            if (schema == null)
                return new KeyValuePair<string, string>(null, null);
            return schema.Parse(hexa);
        }
    }
}
