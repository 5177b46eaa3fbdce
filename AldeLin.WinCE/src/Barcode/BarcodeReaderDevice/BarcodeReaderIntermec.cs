/*
 * Adapts the Intermec BarcodeReader to the shared base class. The reader's BarcodeRead event is
 * forwarded to OnTagRead with the decoded text and the raw bytes, and IsEnabled starts or cancels
 * the reader's threaded read. Dispose unhooks the handler before it disposes the reader, then
 * clears the field so a second Dispose does nothing.
 */
using Intermec.DataCollection;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderIntermec : BarcodeReaderDeviceBase
    {
        private bool m_isEnabled;
        private BarcodeReader m_reader;
        /// <summary>
        /// The threaded read starts here and m_isEnabled is set to true to match it, so a later
        /// IsEnabled = true does not call ThreadedRead again.
        /// </summary>
        public BarcodeReaderIntermec()
        {
            m_reader = new BarcodeReader();
            m_reader.BarcodeRead += reader_BarcodeRead;
            m_reader.ThreadedRead(true);
            m_isEnabled = true;
        }
        public override bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                // The reader is called only when the state changes, so setting the current value
                // again neither starts a second threaded read nor cancels an idle one.
                if (m_isEnabled != value)
                {
                    if (value)
                    {
                        m_reader.ThreadedRead(true);
                    }
                    else
                    {
                        m_reader.CancelRead(true);
                    }
                    m_isEnabled = value;
                }
            }
        }
        void reader_BarcodeRead(object sender, BarcodeReadEventArgs bre)
        {
            OnTagRead(bre.strDataBuffer, bre.DataBuffer, bre.strDataBuffer);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_reader != null)
            {
                m_reader.BarcodeRead -= reader_BarcodeRead;
                m_reader.Dispose();
                m_reader = null;
            }
            base.Dispose(disposing);
        }
    }
}
