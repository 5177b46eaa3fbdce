/*
 * Reads barcodes from a scanner driven through the native Scanner3.dll by polling rather than by
 * events. The constructor enables the scanner and, only if that succeeds, starts a Windows Forms
 * timer. Each tick asks the driver whether a barcode is waiting, fetches it, cleans it and raises
 * OnTagRead. Dispose stops the timer and disables the scanner if it had been enabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderUnitech : BarcodeReaderDeviceBase
    {
        /// <summary>
        /// Flag indicating that Barcode Reader has been enabled.
        /// </summary>
        private bool _IsBarcodeInit;

        /// <summary>
        /// Timer object used to check for barcode scans.
        /// </summary>
        private Timer _Timer;

        #region Dll Imports
        [DllImport("Scanner3.dll", EntryPoint = "PT_EnableBarcode")]
        public static extern int PT_EnableBarcode();

        [DllImport("Scanner3.dll", EntryPoint = "PT_DisableBarcode")]
        public static extern void PT_DisableBarcode();

        [DllImport("Scanner3.dll", EntryPoint = "PT_StartScan")]
        public static extern void PT_StartScan();

        [DllImport("Scanner3.dll", EntryPoint = "PT_StopScan")]
        public static extern void PT_StopScan();

        [DllImport("Scanner3.dll", EntryPoint = "PT_CheckBarcode")]
        public static extern bool PT_CheckBarcode();

        [DllImport("Scanner3.dll", EntryPoint = "PT_GetBarcode")]
        public static extern bool PT_GetBarcode(
          String szBarCode,
          String szCodeID);

        [DllImport("Scanner3.dll", EntryPoint = "PT_SetToDefault")]
        public static extern bool PT_SetToDefault();

        [DllImport("Scanner3.dll", EntryPoint = "PT_SetBarcodePara")]
        public static extern bool PT_SetBarcodePara(
          byte szCodeID,
          byte szValue);

        [DllImport("Scanner3.dll", EntryPoint = "PT_GetBarcodePara")]
        public static extern bool PT_GetBarcodePara(
          byte szCodeID,
          byte szValue);

        [DllImport("Scanner3.dll", EntryPoint = "PT_DllVersion")]
        public static extern Int32 PT_DllVersion();

        [DllImport("Scanner3.dll", EntryPoint = "PT_GetHamsterVersion")]
        public static extern bool PT_GetHamsterVersion(String szHamstVer);
        #endregion
        #region Constructor
        /// <summary>
        /// Construct a Unitech BarcodeReader object.
        /// </summary>
        public BarcodeReaderUnitech()
        {
            _Timer = new Timer();
            _Timer.Tick += OnTimerTick;

            // The code treats a return value of 0 as success. Only then is the timer started, so a
            // failed enable leaves the reader silent, and Dispose will not call PT_DisableBarcode.
            if (PT_EnableBarcode() == 0)
            {
                _IsBarcodeInit = true;
                _Timer.Enabled = true;
            }
            else
            {
                _IsBarcodeInit = false;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Timer event handler. Handle checking for barcode scans and create event to inform the up 
        /// layers when we have barcode.
        /// </summary>
        /// <param name="sender">event sender instance object</param>
        /// <param name="e">event args</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Both strings are pre-sized with spaces (512 and 10 characters) and passed to
            // PT_GetBarcode as the areas the driver fills; the result is then read back from
            // szBarcode.
            String szBarcode = new string(' ', 512);
            String szCodeID = new string(' ', 10);

            if (PT_CheckBarcode())
            {
                if (PT_GetBarcode(szBarcode, szCodeID))
                {
                    String szTmp;
                    // This strips the unused padding, the NUL terminator and line endings. For
                    // example, "12345\r\0" followed by spaces becomes "12345". The same cleaned
                    // text is passed as both the first and third arguments of OnTagRead.
                    szTmp = szBarcode.Trim(new char[] { ' ', '\0', '\r', '\n' });
                    OnTagRead(szTmp, null, szTmp);
                }
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped and unhooked before the scanner is disabled, so no tick can
                // poll a driver that has already been switched off.
                _Timer.Enabled = false;
                _Timer.Tick -= OnTimerTick;
                _Timer = null;

                if (_IsBarcodeInit)
                {
                    PT_DisableBarcode();
                }
            }
            base.Dispose(disposing);
        }

    }
}
