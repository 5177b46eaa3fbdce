using System;
using System.Threading;

namespace AldeLin.Utils
{
    /// <summary>
    /// One-shot timer whose callback runs on the UI thread through the platform's BeginInvoke.
    /// </summary>
    public class MNTimer : ITimer
    {
        private Timer _Timer;
        private Action _ExpiredFunc;
        private readonly object _Lock = new object();

        /// <summary>
        /// Calling Start again replaces the callback and restarts the countdown; only the latest
        /// callback fires.
        /// </summary>
        public void Start(Action expiredFunc, int dueTime)
        {
            lock (_Lock)
            {
                _Timer?.Dispose();
                _ExpiredFunc = expiredFunc;
                Timer timer = null;
                timer = new Timer(state => OnTick(timer), null, Timeout.Infinite, Timeout.Infinite);
                _Timer = timer;
                timer.Change(dueTime, Timeout.Infinite);
            }
        }

        private void OnTick(Timer timer)
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                Action expiredFunc;
                lock (_Lock)
                {
                    // A Stop, Destroy or new Start since this expiry leaves nothing to call.
                    if (_Timer != timer)
                    {
                        return;
                    }
                    _Timer.Dispose();
                    _Timer = null;
                    expiredFunc = _ExpiredFunc;
                }
                expiredFunc?.Invoke();
            });
        }

        public void Stop()
        {
            lock (_Lock)
            {
                _Timer?.Dispose();
                _Timer = null;
            }
        }

        public void Destroy()
        {
            lock (_Lock)
            {
                _Timer?.Dispose();
                _Timer = null;
                _ExpiredFunc = null;
            }
        }
    }
}
