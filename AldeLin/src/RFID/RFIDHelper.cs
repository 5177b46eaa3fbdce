/*
 * Extracts the barcode text from a scanned RFID item. A null item, or one without Text, logs an
 * error, sets both outputs to null and returns false.
 */
using AldeLin.Utils;

namespace AldeLin.RFID
{
    public static class RFIDHelper
    {
        public static bool GetBarcodeFromRFIDReadItem(RFIDReadItem item, out string barcode, out string originalCharacters)
        {
            if (item == null)
            {
                Trace.LogError("GetBarcodeFromRFIDReadItem: no item");
                barcode = null;
                originalCharacters = null;
                return false;
            }

            if (string.IsNullOrEmpty(item.Text))
            {
                Trace.LogError("GetBarcodeFromRFIDReadItem: no gs1 string");
                barcode = null;
                originalCharacters = null;
                return false;
            }

            // On success, both outputs hold the same string: the item's Text, unchanged.
            barcode = item.Text;
            originalCharacters = barcode;

            return true;
        }
    }
}
