/*
 * Drives a Symbol reader as a chain of single pending reads. Each ReadNotify takes the finished
 * result, reports text through OnTagRead, and posts the next Read into the same ReaderData buffer.
 * Start enables the hardware, sets the success feedback and posts the first read. After that,
 * IsEnabled posts or cancels the pending read. If construction fails part way, Destroy stops and
 * disposes whatever was created, and then the exception is rethrown; Dispose runs the same
 * teardown.
 */
using System;
using Symbol.Barcode;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    /// <summary>
    /// Barcode reader 
    /// </summary>
    public class BarcodeReaderSymbol : BarcodeReaderDeviceBase
    {
        private Symbol.Barcode.Reader m_barCode;
        private ReaderData m_bcData;
        private bool m_isEnabled;
        /// <summary>
        /// Constructor
        /// </summary>
        public BarcodeReaderSymbol()
        {
            try
            {
                // Create new reader
                m_barCode = new Symbol.Barcode.Reader();

                // One reusable buffer for text results up to the maximum label length, used by
                // every Read and CancelRead in this class.
                m_bcData = new ReaderData(ReaderDataTypes.Text, ReaderDataLengths.MaximumLabel);

                m_barCode.ReadNotify += m_barCode_ReadNotify;
                Start();
            }
            catch (Exception)
            {
                Destroy();
                throw;
            }
        }
        /// <summary>
        /// Enable/disable reading of barcodes
        /// </summary>
        public override bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled != value)
                {
                    if (value)
                    {
                        m_barCode.Actions.Read(m_bcData);
                    }
                    else
                    {
                        m_barCode.Actions.CancelRead(m_bcData);
                    }
                    m_isEnabled = value;
                }
            }
        }
        /// <summary>
        /// Barcode event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void m_barCode_ReadNotify(object sender, EventArgs e)
        {
            ReaderData barcodeData = m_barCode.GetNextReaderData();

            if (barcodeData.Result == Symbol.Results.SUCCESS)
            {
                if (barcodeData.IsText && IsEnabled == true)
                {
                    OnTagRead(barcodeData.Text, null, barcodeData.Text);                   

                    // m_isEnabled is checked again after OnTagRead because the IsEnabled setter
                    // may have run during it and already posted or cancelled a read.
                    if (!m_bcData.IsPending && m_isEnabled)
                    {
                        m_barCode.Actions.Read(m_bcData);
                    }
                }
                else
                {
                    // Non-text results, and text arriving while disabled, are not reported, but a
                    // read is posted again whatever IsEnabled says.
                    m_barCode.Actions.Read(m_bcData);
                }

            }
        }
        /// <summary>
        /// Start barcode reader
        /// </summary>
        private void Start()
        {
            // The guard keeps a second Start from enabling the hardware and posting a read twice.
            if (!m_isEnabled)
            {
                m_barCode.Actions.Enable();
                m_barCode.Parameters.Feedback.Success.BeepTime = 0;
                m_barCode.Parameters.Feedback.Success.WaveFile = @"\windows\alarm3.wav";
                m_barCode.Actions.Read(m_bcData);
                m_isEnabled = true;
            }
        }
        /// <summary>
        /// Stop barcode reader
        /// </summary>
        private void Stop()
        {
            m_barCode.Actions.Flush();
            m_barCode.Actions.Disable();
            m_isEnabled = false;
        }
        /// <summary>
        /// Destroy
        /// </summary>
        private void Destroy()
        {
            // Exceptions are swallowed so that Destroy can run inside the constructor's catch
            // block without replacing the original exception, and from Dispose without throwing.
            try
            {
                if (m_barCode != null)
                {
                    Stop();
                    m_barCode.Dispose();
                    m_barCode = null;
                }
                if (m_bcData != null)
                {
                    m_bcData.Dispose();
                    m_bcData = null;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            Destroy();
            base.Dispose(disposing);
        }
    }
}
