/*
 * Decodes sgcn-96 tags through Schema.Parse: each partition row splits 41 bits between company
 * prefix and reference, always 12 digits together, and the 41-bit serial is read as a decimal
 * whose first digit is dropped, so 14 header bits + 41 + 41 make 96. GetGS1ElementString then
 * rebuilds the element string from the decoded parts.
 */
using System.Text;

namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SGCN : Schema
    {
        #region Constant
        private const string GS1_STRING = "255";
        private const string DATA_NAME_1 = "CouponReference";
        private const string DATA_NAME_2 = "SerialComponent";
        #endregion

        public override string SchemaName
        {
            get { return "sgcn-96"; }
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

        public override bool IsLastPartIsNumericString
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Appends GS1_STRING, then company and reference digits, then their check digit weighting
        /// the first position 1, then the serial; with partition 0 the reference is empty and only
        /// the company digits are checked.
        /// </summary>
        public override string GetGS1ElementString(string company, string item, string serial)
        {
            StringBuilder r = new StringBuilder();
            r.Append(GS1_STRING);

            string n = string.Format("{0}{1}", company, item);
            r.Append(n);
            r.Append(GetCheckDigit(n, false));
            r.Append(serial);

            return r.ToString();
        }
    }
}
