using PsionTeklogix.Barcode;
using PsionTeklogix.Barcode.ScannerServices;
using System.Threading;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    /// <summary>
    /// Reads barcodes through the Psion Teklogix Scanner class using the ScannerServices driver.
    /// </summary>
    public class BarcodeReaderPsion : BarcodeReaderDeviceBase
    {
        // the Scanner instance
        private PsionTeklogix.Barcode.Scanner m_scanner;

        // the driver used by the Scanner class
        private ScannerServicesDriver m_scannerDriver;

        private string m_tagReadText;
        /// <summary>
        /// Construct a Psion BarcodeReader object.
        /// </summary>
        public BarcodeReaderPsion()
        {
            m_scannerDriver = new ScannerServicesDriver();

            m_scanner = new PsionTeklogix.Barcode.Scanner();
            // set the scanner driver
            m_scanner.Driver = m_scannerDriver;
            // register a scan complete handler
            m_scanner.ScanCompleteEvent += OnScanComplete;
        }

        /// <summary>
        /// The driver is detached from the scanner before either one is disposed. Any exception
        /// during teardown is ignored so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            if (disposing)
            {
                try
                {

                    // disable the scanner
                    if (m_scanner != null)
                    {
                        m_scanner.Driver = null;
                        m_scanner.Dispose();
                    }

                    // dispose of the driver
                    if (m_scannerDriver != null)
                    {
                        m_scannerDriver.Dispose();
                    }
                }
// ReSharper disable EmptyGeneralCatchClause
                catch
// ReSharper restore EmptyGeneralCatchClause
                {
                }
            }

            // Both references are cleared even when disposing is false.
            m_scanner = null;
            m_scannerDriver = null;

            base.Dispose(disposing);
        }

        #region BarcodeReaderBase members

        /// <summary>
        /// Gets or sets a value indicating whether the reader is enabled.
        /// </summary>
        /// <remarks>
        /// The reader can be enabled and disabled many times not concerning 
        /// the <see cref="BarcodeReaderBase.RunState"/> value.
        /// </remarks>
        public override bool IsEnabled
        {
            get
            {
                return m_scanner.Enabled;
            }
            set
            {
                // The scanner's Enabled is written only when the value actually changes.
                if (m_scanner.Enabled == value) return;

                m_scanner.Enabled = value;
            }
        }

        #endregion

        /// <summary>
        /// The scanned text is kept in a field and handed to a new thread, so OnTagRead runs off
        /// the scanner's event thread.
        /// </summary>
        private void OnScanComplete(object sender, ScanCompleteEventArgs e)
        {
            // Copy the data to a Global object we can use to distribute outside the Thread
            var text = e.Text;
            m_tagReadText = text;
            var th = new Thread(() => OnTagRead(text, null, text));
            th.Start();
        }

        private void OnTagReadThread()
        {
            OnTagRead(m_tagReadText, null, m_tagReadText);
            // Cleared after delivery so the next scan starts with no leftover text.
            m_tagReadText = null;

        }
    }
}
