/*
 * Decodes sgln-96 tags through Schema.Parse: every partition row splits 41 bits between company
 * prefix and location reference, always 12 digits together, and the remaining 41 bits are read as
 * a plain decimal extension, so 14 + 41 + 41 make 96.
 */
using System.Text;

namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SGLN : Schema
    {
        #region Consts
        /// <summary>
        /// GS1_STRING opens the element string and GS1_STRING_2 separates the checked digits from
        /// the extension.
        /// </summary>
        private const string GS1_STRING = "414";
        private const string GS1_STRING_2 = "254";

        private const string DATA_NAME_1 = "LocationReference";
        private const string DATA_NAME_2 = "Extension";
        #endregion
         
        #region Properties
        public override string SchemaName
        {
            get { return "sgln-96"; }
        }

        public override int? LastPartLength
        {
            get { return 41; }
        }

        public override System.Collections.Generic.Dictionary<int, PartitionValue> PartitionTable
        {
            get
            {
                return new System.Collections.Generic.Dictionary<int, PartitionValue>()
                {
                    { 0, new PartitionValue(40, 12, 1, 0) },
                    { 1, new PartitionValue(37, 11, 4, 1) },
                    { 2, new PartitionValue(34, 10, 7, 2) },
                    { 3, new PartitionValue(30, 9, 11, 3) },
                    { 4, new PartitionValue(27, 8, 14, 4) },
                    { 5, new PartitionValue(24, 7, 17, 5) },
                    { 6, new PartitionValue(20, 6, 21, 6) }
                };
            }
        }
        #endregion

        /// <summary>
        /// Joins company and reference, appends their check digit weighting the first position 1
        /// (e.g. 123 gives 1+6+3=10, check digit 0), then GS1_STRING_2 and the extension.
        /// </summary>
        public override string GetGS1ElementString(string company, string item, string serial)
        {
            StringBuilder r = new StringBuilder();
            r.Append(GS1_STRING);

            string n = string.Format("{0}{1}", company, item);
            r.Append(n);
            r.Append(GetCheckDigit(n, false));

            r.Append(GS1_STRING_2);

            r.Append(serial);

            return r.ToString();
        }
    }
}
