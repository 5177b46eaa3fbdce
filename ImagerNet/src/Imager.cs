using System;
using Microsoft.WindowsCE.Forms;
using WinCEDevices;

namespace ImagerNet
{
    /// <summary>
    /// The M3 imager. A read takes the next code from the imager device (on this machine the reader
    /// stand-in WinCEDevices.ScanSource) and posts WM_SCAN_DATA to the imager's message window, which
    /// hands it to ImagerDataEvent on the window's thread.
    /// </summary>
    public class Imager : IDisposable
    {
        public enum IMAGER_MODE
        {
            BARCODE_IMAGER = 0,
            SINGLE_SHOT_IMAGER,
            IQMAGE_QIMAGER
        }

        /// <summary>Key event values in the low word of WM_HOTKEY's LParam (MOD_KEYUP marks a release).</summary>
        public const int TRIGGER_KEY_DOWN = 0x0000;
        public const int TRIGGER_KEY_UP = 0x1000;

        internal int m_nImagerMode = (int)IMAGER_MODE.BARCODE_IMAGER;
        internal bool m_bSyncMode;
        internal bool m_bContinueMode;

        private ImagerMessageWindow m_msgWindow;
        private bool m_bOpen;
        private string m_pendingCode;
        private EAN8_PARAMS m_ean8 = new EAN8_PARAMS { bEnable = true };
        private EAN13_PARAMS m_ean13 = new EAN13_PARAMS { bEnable = true };

        public event ImagerDataDelegate ImagerDataEvent;

        public bool Open()
        {
            if (!m_bOpen)
            {
                m_msgWindow = new ImagerMessageWindow(this);
                m_bOpen = true;
            }
            return true;
        }

        public void Close()
        {
            ReadCancel();
            if (m_msgWindow != null)
                m_msgWindow.Dispose();
            m_msgWindow = null;
            m_bOpen = false;
        }

        public void SetSymbologyAll()
        {
            m_ean8.bEnable = true;
            m_ean13.bEnable = true;
        }

        public void GetEAN8(ref EAN8_PARAMS param)
        {
            param = m_ean8;
        }

        public void SetEAN8(ref EAN8_PARAMS param)
        {
            m_ean8 = param;
        }

        public void GetEAN13(ref EAN13_PARAMS param)
        {
            param = m_ean13;
        }

        public void SetEAN13(ref EAN13_PARAMS param)
        {
            m_ean13 = param;
        }

        /// <summary>Starts a read; a code that the device gives is reported through ImagerDataEvent.</summary>
        public void Read()
        {
            if (!m_bOpen)
                return;
            string code = ScanSource.Next();
            if (code == null)
                return;
            m_pendingCode = code;
            Message msg = Message.Create(m_msgWindow.Hwnd, ImagerMessageWindow.WM_SCAN_DATA, IntPtr.Zero, IntPtr.Zero);
            MessageWindow.PostMessage(ref msg);
        }

        /// <summary>Drops a read that has not been reported yet.</summary>
        public void ReadCancel()
        {
            m_pendingCode = null;
        }

        /// <summary>Single-shot mode takes a picture; this device has no camera, so nothing is taken.</summary>
        public void CAMCapture()
        {
        }

        /// <summary>Image-quality mode reads like a barcode read while the trigger is held.</summary>
        public void IQImagingStart()
        {
            Read();
        }

        public void IQImagingStop()
        {
            ReadCancel();
        }

        /// <summary>Called by the message window for WM_SCAN_DATA and WM_IQ_DATA: reports the code read.</summary>
        internal void OnScanDataMsg()
        {
            string code = m_pendingCode;
            m_pendingCode = null;
            if (code == null)
                return;
            ImagerDataDelegate handler = ImagerDataEvent;
            if (handler != null)
                handler(this, new ImagerDataArgs(code, 0));
        }

        public void Dispose()
        {
            Close();
        }
    }
}
