/*
 * Connects the CipherLab reader engine to the shared barcode base class. A hidden message window
 * listens for the registered decode message. On a success notification it pulls the decoded text
 * from the engine and hands it to OnTagRead. The constructor creates that window before it
 * initializes the engine, and disposing resets the engine to its defaults.
 */
using Reader;
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    /// <summary>
    /// Barcode reader for CipherLab 8001 devices
    /// </summary>
    public class BarcodeReaderCipherLab : BarcodeReaderDeviceBase
    {
        // Class encapsulating the window message pump
        private class MsgWindow : MessageWindow
        {
            // Import RegisterWindowMessage so we can register our custom windows message for barcode read notification 
            [DllImport("coredll", SetLastError = true)]
            public static extern uint RegisterWindowMessage(string lpString);

            /// <summary>
            /// RegisterWindowMessage returns the same id for the same string across the system, so
            /// comparing m.Msg with this value picks out the decode notification.
            /// </summary>
            private uint _DecodeMsg = RegisterWindowMessage("WM_DECODEDATA");

            private BarcodeReaderCipherLab _Parent;

            public MsgWindow(BarcodeReaderCipherLab parent)
                : base()
            {
                _Parent = parent;
            }

            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
            {
                if (m.Msg == _DecodeMsg)
                {
                    if (m.WParam.ToInt32() == (int)Reader.WMDecode.WParam.DecodeSuccess)
                    {
                        string barcode = string.Empty;
                        // Data is fetched only while the parent is enabled, so a notification that
                        // arrives while disabled is dropped. The text is passed as both the first
                        // and the third argument, with no raw bytes.
                        if (_Parent.IsEnabled == true && Reader.ReaderEngineAPI.GetDecodeData(ref barcode, 5000) == (int)Reader.ReaderAPI.SUCCESS)
                        {
                            _Parent.OnTagRead(barcode, null, barcode);
                        }
                    }

                }
                // Every message, handled decode messages included, still goes on to the base
                // handler.
                base.WndProc(ref m);
            }
        };

        private MsgWindow _MsgWin;

        /// <summary>
        /// Constructor
        /// </summary>
        public BarcodeReaderCipherLab()
        {
            _MsgWin = new MsgWindow(this);

            // Init the decoder DLL
            if (Reader.ReaderEngineAPI.InitReader() != 1)
            {
                throw new Exception("CipherLab barcode reader init failed!");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Reader.ReaderEngineAPI.ResetReaderToDefault(255);
            }
            base.Dispose(disposing);
        }
    }
}
