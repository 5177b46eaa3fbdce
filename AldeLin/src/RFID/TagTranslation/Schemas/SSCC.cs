/*
 * Decodes sscc-96 tags through Schema.Parse: each partition row splits 58 bits into company prefix
 * and serial reference totalling 17 digits. With LastPartLength null only 14 + 58 bits are read,
 * any remaining bits are ignored, and the URI template has no fifth field.
 */
using System.Text;

namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SSCC : Schema
    {
        #region Consts
        private const string GS1_STRING = "00";

        private const string DATA_NAME_1 = "SerialReference";
        private const string DATA_NAME_2 = "Reserved";  
        #endregion

        public override string SchemaName
        {
            get { return "sscc-96"; }
        }

        public override int? LastPartLength
        {
            get { return null; }
        }

        public override string UriTagTemplate
        {
            get { return "urn:epc:tag:{0}:{1}.{2}.{3}"; }
        }

        public override System.Collections.Generic.Dictionary<int, PartitionValue> PartitionTable
        {
            get
            {
                return new System.Collections.Generic.Dictionary<int, PartitionValue>(){
                { 0, new PartitionValue(40,12,18,5) },
                { 1, new PartitionValue(37,11,21,6) },
                { 2, new PartitionValue(34,10,24,7) },
                { 3, new PartitionValue(30,9,28,8) },
                { 4, new PartitionValue(27,8,31,9) },
                { 5, new PartitionValue(24,7,34,10) },
                { 6, new PartitionValue(20,6,38,11) } 
            };
            }
        }

        public override string GetGS1ElementString(string company, string item, string serial)
        {
            StringBuilder r = new StringBuilder();
            r.Append(GS1_STRING);

            // As in SGTIN, the first reference digit moves before the company prefix; the check
            // digit weights the first position 3 and nothing follows it, since the last part
            // passed in is null.
            string n = string.Format("{0}{1}{2}", SubstringAndRemove(ref item, 1), company, item);
            r.Append(n);
            r.Append(GetCheckDigit(n, true));

            return r.ToString();
        }
    }
}
