/*
 * Decodes a hex EPC tag into a tag URI and a GS1 element string, with subclasses supplying layout
 * data and the element-string format. Parse turns hex into a bit string, consumes header, filter
 * and partition fields, takes company and extension widths from the subclass PartitionTable, then
 * reads an optional last part of LastPartLength bits. Virtual flags choose whether parts are
 * decoded as numbers or 7-bit text and whether they are URI-escaped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.RFID.TagTranslation.Schemas
{
    /// <summary>
    /// One partition row: bit width and decimal digit count of the company prefix and of the field
    /// that follows it.
    /// </summary>
    public class PartitionValue
    {
        #region Properties
        public int CompanyPrefixBitLength { get; set; }
        public int CompanyPrefixDigitLength { get; set; }
        public int ExtensionBitLength { get; set; }
        public int ExtensionDigitLength { get; set; }

        #endregion

        #region Constructor

        public PartitionValue(int companyBL, int companyDL, int extensionBL, int extensionDL)
        {
            this.CompanyPrefixBitLength = companyBL;
            this.CompanyPrefixDigitLength = companyDL;
            this.ExtensionBitLength = extensionBL;
            this.ExtensionDigitLength = extensionDL;
        }

        #endregion
    }

    public abstract class Schema
    {
        #region Consts

        protected const string DATA_NAME_COMPANY = "GS1CompanyPrefix";
        protected const string DATA_NAME_FILTER = "Filter";
        protected const string DATA_NAME_INDICATOR = "Indicator";
        protected const string DATA_NAME_SCHEMA = "Schema";
        protected const string DATA_NAME_TAGURI = "Uri";

        protected const string DATA_GS1_ELEMENT_FIRSTPART = "GS1Element_1";
        protected const string DATA_GS1_ELEMENT_SECONDPART = "GS1Element_2";

        protected const string DATA_GS1_CHAR = "↔";

        #endregion

        #region Properties

        public abstract string SchemaName { get; }

        /// <summary>
        /// Header, filter and partition take the first 8 + 3 + 3 = 14 bits; the header is skipped.
        /// </summary>
        public int HeaderLength { get { return 8; } }
        public int FilterLength { get { return 3; } }
        public int PartitionLegth
        {
            get { return 3; }
        }

        /// <summary>
        /// Character width used when the first part is text; the last part always uses 7.
        /// </summary>
        public virtual int StringDecodeBit
        {
            get { return 7; }
        }

        public virtual string UriTagTemplate
        {
            get { return "urn:epc:tag:{0}:{1}.{2}.{3}.{4}"; }
        }

        public virtual bool IsFirstPartIsString { 
            get { return false; }
        }

        public virtual bool IsLastPartIsString
        {
            get { return false; }
        }

        public virtual bool IsLastPartIsNumericString
        {
            get { return false; }
        }

        public virtual bool IsWithoutLeadingZeros
        {
            get { return false; }
        }

        public virtual bool EscapeNeeded
        {
            get { return false; }
        }

        private static Dictionary<string, string> _EscapedCharacters
        {
            get
            {
                return new Dictionary<string, string>()
                    {
                        {"%","%25" },
                        {"\"","%22"},
                        {"&", "%26"},
                        {"/", "%2F"},
                        {"<", "%3C"},
                        {">","%3E" },
                        {"?","%3F" }
                    };
            }
        }
        #endregion

        #region Abstract functions

        /// <summary>
        /// Null means Parse reads nothing after the extension and fills only four template fields.
        /// </summary>
        public abstract int? LastPartLength { get; }
        public abstract Dictionary<int, PartitionValue> PartitionTable { get; }

        #endregion

        #region Virtual functions
        public virtual string GetGS1ElementString(string company, string item, string serial)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the tag URI as key and GetGS1ElementString's result as value; the subclass
        /// receives company and first part unescaped, and lastPart null when there is no last part.
        /// </summary>
        public virtual KeyValuePair<string, string> Parse(string hexa)
        {
            string binary = GetBinaryFromHexa(hexa);
            SubstringAndRemove(ref binary, HeaderLength);
            string filter = GetDecimalStringFromBinary(SubstringAndRemove(ref binary, FilterLength));
            string partitionValue = GetDecimalStringFromBinary(SubstringAndRemove(ref binary, PartitionLegth));

            PartitionValue partVal;
            // Three partition bits give 0 to 7; 7 is in none of the shown tables and throws.
            if (!PartitionTable.TryGetValue(int.Parse(partitionValue), out partVal))
            {
                throw new Exception("Invalid partition value");
            }

            // Company bits become a decimal padded to the row's digit count, e.g. 614141 in 40
            // bits gives 000000614141 for partition 0.
            string company = GetDecimalValue(SubstringAndRemove(ref binary, partVal.CompanyPrefixBitLength), partVal.CompanyPrefixDigitLength);
            string item = SubstringAndRemove(ref binary, partVal.ExtensionBitLength);

            string firstPart;
            if (IsFirstPartIsString)
            {
                firstPart = BinToString(ConvertBinToBit(item, StringDecodeBit, 8));
            }
            else
            {
                firstPart = GetDecimalValue(item, partVal.ExtensionDigitLength, IsWithoutLeadingZeros);
            }

            string serial;
            string lastPart = null;

            if (LastPartLength.HasValue)
            {
                string serialHex = SubstringAndRemove(ref binary, LastPartLength.Value);
                if (IsLastPartIsString)
                {
                    // Text last parts: 140 bits become twenty 7-bit groups, each widened to 8 bits
                    // and read as one character, with zero groups skipped.
                    lastPart = BinToString(ConvertBinToBit(serialHex, 7, 8));
                }
                else
                {
                    lastPart = GetDecimalStringFromBinary(serialHex);
                    if (IsLastPartIsNumericString)
                    {
                        // Drops the leading digit of the decimal, so a value of 10042 yields 0042.
                        lastPart = lastPart.Remove(0, 1);
                    }
                }

                serial = String.Format(UriTagTemplate, SchemaName, filter, company, EscapeNeeded ? Escape(firstPart) : firstPart, EscapeNeeded ? Escape(lastPart) : lastPart);
            }
            else
            {
                serial = String.Format(UriTagTemplate, SchemaName, filter, company, EscapeNeeded ? Escape(firstPart) : firstPart);
            }

            return new KeyValuePair<string, string>(serial, GetGS1ElementString(company, firstPart, lastPart));
        }

        #endregion

        #region Shared functions

        /// <summary>
        /// Weights alternate 3 and 1 from the first character when odd is true, 1 and 3 when false;
        /// the result raises the sum to the next multiple of 10. Example: 123 with odd true sums
        /// 3+2+9=14, giving 6. A non-digit character makes int.Parse throw.
        /// </summary>
        protected string GetCheckDigit(string firstpart, bool odd)
        {
            int sum = 0;
            int count = 1;
            foreach (char c in firstpart)
            {
                int d = int.Parse(c.ToString());
                if (count % 2 == 1)
                    sum += odd ? 3 * d : d;
                else
                    sum += odd ? d : 3 * d;
                count++;
            }
            string r = ((10 - sum % 10) % 10).ToString();
            return r;
        }


        #endregion

        #region Private Functions
        private static string GetDecimalValue(string valueBinary, int digitLength)
        {
            return GetDecimalValue(valueBinary, digitLength, false);
        }
        private static string GetDecimalValue(string valueBinary, int digitLength, bool withoutLeadingZeros)
        {
            // A zero digit count returns an empty string whatever the bits, e.g. SGCN partition 0
            // with its single extension bit.
            if (digitLength == 0)
                return string.Empty;

            // Without padding, leading zeros are lost: bits for 42 give 42 rather than 000042.
            if (withoutLeadingZeros)
                return GetDecimalStringFromBinary(valueBinary);
            else
                return GetDecimalStringFromBinary(valueBinary).PadLeft(digitLength, '0');
        }
        #endregion

        #region Protected Functions

        /// <summary>
        /// Cuts count characters off the front of binary and returns them, advancing the caller's
        /// position; asking for more than remain throws ArgumentOutOfRangeException.
        /// </summary>
        protected static string SubstringAndRemove(ref string binary, int count)
        {
            string result = binary.Substring(0, count);
            binary = binary.Remove(0, count);
            return result;
        }

        protected static string GetBinaryFromHexa(string hexa)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in hexa)
            {
                // Each hex digit becomes exactly 4 bits, so A3 gives 10100011; a non-hex character
                // throws.
                sb.Append(Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'));
            }

            return sb.ToString();
        }

        protected static string ConvertBinToBit(string s, int fromBit, int toBit)
        {
            StringBuilder sb = new StringBuilder();
            // Splits s into fromBit-wide groups and left-pads each to toBit; a trailing group
            // shorter than fromBit is dropped, e.g. 1000001 with 7 to 8 gives 01000001.
            for (int i = 0; i < s.Length; i += fromBit)
            {
                if (fromBit + i > s.Length)
                    break;

                string part = s.Substring(i, fromBit);
                sb.Append(part.PadLeft(toBit, '0'));
            }
            return sb.ToString();
        }

        protected static string BinToString(string binary)
        {
            StringBuilder sb = new StringBuilder();
            // Reads whole bytes only, ignoring a trailing remainder under 8 bits, and skips zero
            // bytes, so 01000001 followed by 00000000 yields A.
            for (int i = 0; i <= binary.Length - 8; i += 8)
            {
                string s = binary.Substring(i, 8);
                int mitv = Convert.ToInt32(s, 2);
                if (mitv == 0) continue;
                sb.Append((char)mitv);
            }

            return sb.ToString();
        }

        protected static string GetDecimalStringFromBinary(string binary)
        {
            // Leading zero bits vanish from the decimal text; callers pad it where a digit count
            // matters.
            return Convert.ToInt64(binary, 2).ToString();
        }

        protected static string Escape(string value)
        {
            string escapedString = value;
            // % must be replaced before the others, or the % in their codes would be escaped again
            // (a/b would end as a%252Fb).
            foreach (var kvp in _EscapedCharacters)
            {
                escapedString = escapedString.Replace(kvp.Key, kvp.Value);
            }

            return escapedString;
        }

        #endregion
    }
}
