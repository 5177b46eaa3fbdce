/*
 * Decodes sgtin-96 tags through Schema.Parse: each partition row gives 44 bits and 13 digits for
 * company prefix plus item reference, followed by a 38-bit serial read as a decimal, so 14 header
 * bits + 44 + 38 make 96.
 */
using System.Text;

namespace AldeLin.RFID.TagTranslation.Schemas
{
    public class SGTIN : Schema
    {
        #region Consts
        private const string GS1_STRING = "01";
        private const string GS1_STRING_2 = "21";

        private const string DATA_NAME_1 = "ItemReference";
        private const string DATA_NAME_2 = "Serial";
        #endregion

        #region Properties
        public override string SchemaName
        {
            get { return "sgtin-96"; }
        }

        public override System.Collections.Generic.Dictionary<int, PartitionValue> PartitionTable
        {
            get
            {
                return new System.Collections.Generic.Dictionary<int, PartitionValue>(){
                { 0, new PartitionValue(40,12,4,1) },
                { 1, new PartitionValue(37,11,7,2) },
                { 2, new PartitionValue(34,10,10,3) },
                { 3, new PartitionValue(30,9,14,4) },
                { 4, new PartitionValue(27,8,17,5) },
                { 5, new PartitionValue(24,7,20,6) },
                { 6, new PartitionValue(20,6,24,7) } 
            };
            }
        }

        public override int? LastPartLength
        {
            get
            {
                return 38;
            }
        }
        #endregion

        public override string GetGS1ElementString(string company, string item, string serial)
        {
            StringBuilder r = new StringBuilder();
            r.Append(GS1_STRING);

            // The first item digit moves to the front: arguments are evaluated left to right, so
            // the third sees item already shortened; item 812345 with company 0614141 gives
            // 8061414112345, checked with the first position weighted 3.
            string n = string.Format("{0}{1}{2}", SubstringAndRemove(ref item, 1), company, item);
            r.Append(n);
            r.Append(GetCheckDigit(n, true));

            r.Append(GS1_STRING_2);

            r.Append(serial);

            return r.ToString();
        }
    }
}
