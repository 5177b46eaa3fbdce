/*
 * Drives an integrated scanner through the IACUTIL native API, started by hardware scan buttons. A
 * hidden message window owns both buttons as hotkeys; a key-down starts a background thread, or
 * stops the running one. That thread blocks in the native trigger call until it returns data. The
 * thread never raises OnTagRead itself: it posts the text as a BSTR to the window, and WndProc
 * frees the BSTR and raises OnTagRead on the window's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.WindowsCE.Forms;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderIngenico : BarcodeReaderDeviceBase
    {
        const int LEFT_SCAN_BUTTON = 0x78; // 120
        const int RIGHT_SCAN_BUTTON = 0x79; // 121

        /// <summary>
        /// Receives the hotkey messages and the posted read results; created in Start and disposed
        /// in Stop.
        /// </summary>
        HardwareKeyWindow m_hardwareKeyWnd;
        
        /// <summary>
        /// Non-null while a scan is in progress; StartScan uses it to decide between starting and
        /// stopping.
        /// </summary>
        Thread m_scanThread;

        /// <summary>
        /// Sequential layout exchanged by reference with apiBarcodeReaderTriggerOnData; ScanThread
        /// reads the first dwOutBufLen bytes of btOutBuf.
        /// </summary>
        private struct BcrOutStringBufStruct
        {
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2048)]
            public byte[] btOutBuf;
            public Int32 dwOutBufLen;
            public Int32 triggerTime;
            public Int32 runTime;
            public Int32 statusCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public String btOutStringBuf;
        }

        [DllImport("IACUTIL.dll")]
        static extern bool apiBarcodeReaderTriggerOnData(ref BcrOutStringBufStruct pOutStringBufStruct);

        [DllImport("IACUTIL.dll")]
        static extern bool apiBarcodeReaderTriggerOff();
        
        /// <summary>
        /// Define a hotkey
        /// </summary>
        [DllImport("COREDLL.DLL", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        /// <summary>
        /// Cancels defined hotkey
        /// </summary>
        [DllImport("COREDLL.DLL", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Cancel process assignment
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="vk"></param>
        /// <returns></returns>
        [DllImport("COREDLL.DLL", SetLastError = true)]
        private static extern bool UnregisterFunc1(uint hWnd, uint vk);

        public BarcodeReaderIngenico()
        {
            Start();
        }

        protected override void Dispose(bool disposing)
        {
            // StopScan runs even on the finalizer path so that a blocked native read is released.
            // Window and hotkey cleanup happens only when disposing.
            StopScan();

            if (disposing)
            {
                Stop();
            }

            base.Dispose(disposing);
        }

        private void Start()
        {
            m_hardwareKeyWnd = new HardwareKeyWindow(this);
            RegisterKey(LEFT_SCAN_BUTTON);
            RegisterKey(RIGHT_SCAN_BUTTON);
        }

        /// <summary>
        /// Keys are unregistered before the window is disposed because the hotkeys are bound to its
        /// Hwnd.
        /// </summary>
        private void Stop()
        {
            UnregisterKey(LEFT_SCAN_BUTTON);
            UnregisterKey(RIGHT_SCAN_BUTTON);
            if (m_hardwareKeyWnd != null)
            {
                m_hardwareKeyWnd.Dispose();
            }
            m_hardwareKeyWnd = null;
        }

        /// <summary>
        /// Acts as a toggle: the first press starts a thread, and a press while one is running
        /// turns the trigger off and waits for that thread to end.
        /// </summary>
        private void StartScan()
        {
            if (m_scanThread == null)
            {
                if (IsEnabled)
                {
                    m_scanThread = new Thread(ScanThread);
                    m_scanThread.Priority = System.Threading.ThreadPriority.Normal;
                    m_scanThread.Start();
                }
            }
            else
            {
                StopScan();
            }
        }

        private void StopScan()
        {
            // Turning the trigger off makes the blocked native call return, so the Join below can
            // complete.
            apiBarcodeReaderTriggerOff();

            if (m_scanThread != null)
            {
                m_scanThread.Join();
            }                

            m_scanThread = null;
        }

        private void ScanThread()
        {
            BcrOutStringBufStruct outStringBufStruct = new BcrOutStringBufStruct();
            outStringBufStruct.triggerTime = 30000;
            // Blocks until the native reader returns. A false result means no data, and nothing is
            // posted.
            bool status = apiBarcodeReaderTriggerOnData(ref outStringBufStruct);
            if (status)
            {
                // Bytes are decoded with the platform default code page, then CR and LF are
                // removed, so a scanner suffix such as "ABC\r\n" yields "ABC".
                string tag = Encoding.Default.GetString(outStringBufStruct.btOutBuf, 0, outStringBufStruct.dwOutBufLen);
                tag = tag.Replace("\r", "").Replace("\n", "");
                
                if (IsEnabled && m_hardwareKeyWnd != null)
                {
                    // The BSTR allocated here is owned by the message; WndProc frees it after
                    // reading it. The message is skipped when the reader is disabled or the window
                    // is already gone.
                    Message m = new Message
                    {
                        HWnd = m_hardwareKeyWnd.Hwnd,
                        Msg = HardwareKeyWindow.WM_TAGREAD,
                        LParam = Marshal.StringToBSTR(tag)
                    };
                    MessageWindow.PostMessage(ref m);
                }
            }

            // Nulls the thread handle so that it will restart on next OnKeyDown event
            m_scanThread = null;
        }

        /// <summary>
        /// The key code is not used; either registered button starts or stops a scan.
        /// </summary>
        internal void OnKeyDown(int code)
        {
            StartScan();
        }

        internal void OnKeyUp(int code)
        {
        }

        /// <summary>
        /// Subscribe the method that executes the process when a specific key is pressed.
        /// </summary>
        /// <param name="keyCode">Subscribed key code</param>
        private void RegisterKey(int keyCode)
        {
            // Because the hotkey id equals the key code, WM_HOTKEY delivers the button code in
            // WParam.
            bool ret = false;

            if (m_hardwareKeyWnd != null)
            {
                // Cancel the key assignment of SIP
                UnregisterFunc1(0x1008, (uint)keyCode);

                // Hotkey Set
                ret = RegisterHotKey(m_hardwareKeyWnd.Hwnd, keyCode, 0x1008, (uint)keyCode);
                // A failed registration throws, which also makes the constructor fail.
                if (!ret)
                {
                    throw new ArgumentException("Unable to register scan button.");
                }
                
            }
            else
            {
                throw new ArgumentException("No window");
            }
        }

        /// <summary>
        /// Cancel the subscription of keypress
        /// </summary>
        /// <param name="keyCode">key code</param>
        private void UnregisterKey(int keyCode)
        {
            if (m_hardwareKeyWnd != null)
            {
                UnregisterHotKey(m_hardwareKeyWnd.Hwnd, keyCode);
            }
            else
            {
                throw new ArgumentException("No window");
            }
        }

        /// <summary>
        /// Window class for MessageWindow handling hardware key events
        /// </summary>
        private class HardwareKeyWindow : MessageWindow
        {
            // Number is a code of Hot Key
            private const int WM_HOTKEY = 0x0312;
            /// <summary>
            /// Private message used to move read results from ScanThread to the window's thread.
            /// </summary>
            internal const int WM_TAGREAD = 0x0401; // WM_USER + 1
            
            // Flag in the hotkey message marking a released key
            private const int MOD_KEYUP = 0x1000;

            private BarcodeReaderIngenico m_Parent;

            internal HardwareKeyWindow(BarcodeReaderIngenico parent)
            {
                m_Parent = parent;
            }

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    case WM_HOTKEY:
                        // When called in the KeyDown WM_HOTKEY message
                        if (m_Parent != null)
                        {
                            // The low word of a WM_HOTKEY LParam carries the modifier flags; a set
                            // MOD_KEYUP bit marks the release, so only presses start scanning.
                            if (((int)m.LParam & MOD_KEYUP) != MOD_KEYUP)
                            {
                                m_Parent.OnKeyDown(((int)m.WParam));
                            }
                            else
                            {
                                m_Parent.OnKeyUp(((int)m.WParam));
                            }
                        }
                        break;
                    case WM_TAGREAD:
                        if (m_Parent != null)
                        {
                            // The string is copied out before the BSTR is freed, because LParam
                            // does not stay valid after FreeBSTR.
                            string tag = Marshal.PtrToStringBSTR(m.LParam);
                            Marshal.FreeBSTR(m.LParam);
                            m_Parent.OnTagRead(tag, null, tag);
                        }
                        break;
                }
                // Every message, handled or not, is also passed to the base MessageWindow.
                base.WndProc(ref m);
            }
        }
    }        
}
