/*
 * Base for printers that take ZPL text: each subclass reports its connection type and implements
 * Print, while static helpers turn ZPL into UTF-8 bytes and convert MAC addresses between the
 * colon-separated and bare 12-character forms.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace AldeLin.Printer
{
    public abstract class PrinterBase
    {
        #region Property

        public abstract PrinterSetting.PrinterType Type { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Print barcodes
        /// </summary>
        /// <param name="setting">Printer setting</param>
        /// <param name="zplString">ZplString to print.</param>
        public abstract void Print(PrinterSetting setting, string zplString);

        /// <summary>
        /// Get byte string.
        /// </summary>
        public static byte[] GetByteString(string ZplString)
        {
            return System.Text.Encoding.UTF8.GetBytes(ZplString);
        }

        public static string GetFormatedMacAddress(string macAddress)
        {
            if (macAddress.Contains(":"))
                return macAddress;

            // Inserts a colon after each pair of the first 12 characters, e.g. 001122AABBCC
            // becomes 00:11:22:AA:BB:CC; input that already contains a colon is returned
            // unchanged.
            string pattern = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
            string replacement = "$1:$2:$3:$4:$5:$6";
            return Regex.Replace(macAddress, pattern, replacement);
        }
        public static string GetMacAddressWithoutFormat(string macAddress)
        {
            return Regex.Replace(macAddress, ":", "");
        }

        public static bool IsValidMacAddress(string macAddress)
        {
            // Valid when removing colons leaves exactly 12 characters and the string holds only
            // hex digits and colons, so both forms of an address pass.
            return GetMacAddressWithoutFormat(macAddress).Length == 12 && Regex.IsMatch(macAddress, @"\A\b[0-9a-fA-F:]+\b\Z");
        }
        #endregion
    }
}
