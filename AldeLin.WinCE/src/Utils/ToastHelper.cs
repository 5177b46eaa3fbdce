/*
 * Shows toast messages, creating a new ToastMessageBoxForm on each call. The overloads with a
 * sound flag ignore the flag and forward to the plain ones. Only ShowWithForce skips the per-login
 * setting check.
 */
using System.Windows.Forms;

namespace AldeLin.Utils
{
    class ToastHelper : IToastHelper
    {
        public void Show(string text)
        {
            Show(text, 1000);
        }

        public void ShowWithForce(string text)
        {
            new ToastMessageBoxForm().Show(text, 1100);
        }

        public void Show(string text, int millisecondsTimeout)
        {
            if (!AldeLin.SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShowToastMessages", true)) return;
            // The form gets 100 ms more than requested, so the default 1000 ms becomes 1100, the
            // same time ShowWithForce uses.
            new ToastMessageBoxForm().Show(text, millisecondsTimeout + 100);
        }

        public void Show(string text, bool withSound)
        {
            Show(text);
        }

        public void Show(string text, int interval, bool withSound)
        {
            Show(text, interval);
        }
    }
}
