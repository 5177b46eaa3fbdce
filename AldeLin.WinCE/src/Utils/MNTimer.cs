/*
 * A one-shot timer built on a Windows Forms timer. Start arms it to call the given action once
 * after dueTime milliseconds, and Stop disarms it. Destroy detaches it, so a later Start builds a
 * new one.
 */
using System;
using System.Threading;

namespace AldeLin.Utils
{
    public class MNTimer : ITimer
    {
        private System.Windows.Forms.Timer _IncreaseDecreaseTimer;
        private Action _ExpiredFunc;

        public void Start(Action expiredFunc, int dueTime)
        {
            _ExpiredFunc = expiredFunc;

            if (_IncreaseDecreaseTimer == null)
            {
                _IncreaseDecreaseTimer = new System.Windows.Forms.Timer();
                _IncreaseDecreaseTimer.Tick += OnTick;
            }

            _IncreaseDecreaseTimer.Interval = dueTime;
            // Turning it off and on restarts the countdown, so calling Start again before it fires
            // replaces both the action and the delay.
            _IncreaseDecreaseTimer.Enabled = false;
            _IncreaseDecreaseTimer.Enabled = true;
        }

        private void OnTick(object sender, EventArgs args)
        {
            // Disabling first makes each Start fire at most once, and lets the action call Start
            // again to rearm.
            _IncreaseDecreaseTimer.Enabled = false;
            _ExpiredFunc();
        }

        public void Stop()
        {
            if (_IncreaseDecreaseTimer == null)
                return;

            _IncreaseDecreaseTimer.Enabled = false;
        }

        public void Destroy()
        {
            if (_IncreaseDecreaseTimer != null)
            {
                _IncreaseDecreaseTimer.Enabled = false;
                _IncreaseDecreaseTimer.Tick -= OnTick;
                _IncreaseDecreaseTimer = null;
            }

            _ExpiredFunc = null;
        }
    }
}
