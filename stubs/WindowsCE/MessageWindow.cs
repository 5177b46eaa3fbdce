// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow (.NET Compact Framework): a hidden window that
// receives window messages in WndProc. Here a window is known by a handle this class hands out; messages
// posted to it are run on the thread that created it (through a hidden WinForms control), messages sent
// to it run at once on the caller's thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        private static readonly Dictionary<IntPtr, MessageWindow> _windows = new Dictionary<IntPtr, MessageWindow>();
        private static int _lastHandle = 0x10000;

        private readonly IntPtr _hwnd;
        private readonly Control _invoker;

        public MessageWindow()
        {
            _hwnd = new IntPtr(Interlocked.Increment(ref _lastHandle));
            _invoker = new Control();
            _invoker.CreateControl();
            lock (_windows)
                _windows[_hwnd] = this;
        }

        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        private static MessageWindow Find(IntPtr hwnd)
        {
            lock (_windows)
            {
                MessageWindow w;
                return _windows.TryGetValue(hwnd, out w) ? w : null;
            }
        }

        /// <summary>Runs the message through the target window's WndProc on the caller's thread.</summary>
        public static void SendMessage(ref Message m)
        {
            MessageWindow w = Find(m.HWnd);
            if (w != null)
                w.WndProc(ref m);
        }

        /// <summary>Queues the message for the target window's thread.</summary>
        public static void PostMessage(ref Message m)
        {
            MessageWindow w = Find(m.HWnd);
            if (w == null)
                return;
            Message copy = m;
            w._invoker.BeginInvoke(new MethodInvoker(delegate { w.WndProc(ref copy); }));
        }

        public void Dispose()
        {
            lock (_windows)
                _windows.Remove(_hwnd);
            _invoker.Dispose();
        }
    }
}
