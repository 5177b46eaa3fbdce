/*
 * Wraps a Casio barcode reader library as a BarcodeReaderDeviceBase. The constructor configures
 * and opens the reader, and points its scan notifications at a hidden message window. When that
 * window receives message 0x930 with WParam 1, it reads the reader status, fetches the scanned
 * bytes and passes a trimmed ASCII string to the parent through OnTagRead. Dispose closes the
 * reader.
 */
using Calib.OBReadLibNet;
using Microsoft.WindowsCE.Forms;
using System;
using System.Text;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderCasio : BarcodeReaderDeviceBase
    {
        private OBRMessageWindow _MsgWin;

        public BarcodeReaderCasio()
        {
            // The window must exist before the next call, because its handle is passed there.
            _MsgWin = new OBRMessageWindow(this);

            // Every setup call goes through CheckResult, so any nonzero return stops construction
            // with an exception.
            CheckResult(Api.OBRSetScanningNotification(1, _MsgWin.Hwnd));
            CheckResult(Api.OBRSetBuffType(0));
            CheckResult(Api.OBRSetScanningType(1));
            CheckResult(Api.OBROpen(IntPtr.Zero, 0));
        }

        private void CheckResult(int result)
        {
            if (result != 0)
            {
                throw new Exception("Casio barcode reader init failed!");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Api.OBRClose();
            }
            base.Dispose(disposing);
        }

        private class OBRMessageWindow : MessageWindow
        {
            private BarcodeReaderCasio _Parent;

            public OBRMessageWindow(BarcodeReaderCasio parent)
            {
                _Parent = parent;
            }

            private void Decode()
            {
                int result;

                int sbsts = 0;
                byte sttype = 0;
                int length = 0;
                byte[] buff = new byte[255];
                byte bufflen = (byte)buff.Length;

                result = Api.OBRGetStatus(ref sbsts, ref sttype);

                if (sttype > 0)
                {
                    // Data is fetched only when sttype is above zero. A scan is dropped, not kept,
                    // when the parent is disabled or the read returns nonzero.
                    result = Api.OBRGets(buff, ref length, ref bufflen);
                    if (_Parent.IsEnabled && result == 0)
                    {
                        ASCIIEncoding enc = new ASCIIEncoding();
                        // All 255 bytes are decoded, not just length bytes, so trailing NUL and
                        // tab characters are trimmed and a leading 0x1D group separator is
                        // removed; for example, bytes 0x1D '1' '2' '3' followed by zeros give
                        // "123".
                        string barcode = enc.GetString(buff, 0, buff.Length).TrimEnd(new char[] { (char)0, (char)9 }).TrimStart(new char[] { '\x001d' });

                        _Parent.OnTagRead(barcode, null, barcode);
                    }
                }

                // The buffer is cleared after every notification, whether or not a barcode was
                // read.
                result = Api.OBRClearBuff();
            }

            protected override void WndProc(ref Message m)
            {
                int msg = m.Msg;

                if (msg == 0x930)
                {
                    if (m.WParam == (IntPtr)1)
                    {

                        Decode();
                    }
                }

                // Every message, including the one handled above, still reaches the base window
                // procedure.
                base.WndProc(ref m);
            }
        }
    }
}
