/*
 * Base for all readers: holds the enabled flag and the BarcodeScanned event that BarcodeManager
 * subscribes to, and lets subclasses finish enabling later through a stored callback.
 */
using AldeLin.Utils;
using System;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Represents a base barcode reader. 
    /// </summary>
    public abstract class BarcodeReaderBase : Disposable
    {
        protected Action<Exception> _AsyncEnablingFinished;

        public virtual bool IsEnabled { get; set; }

        public event Action<string, string> BarcodeScanned;

        protected virtual void OnTagRead(string text, byte[] raw, string originalCharacters)
        {
            Action<string, string> handler = BarcodeScanned;
            if (handler != null)
            {
                handler(text, originalCharacters);
            }
        }

        protected virtual bool IsAsyncEnabling
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Non-async readers report success right after IsEnabled is set, and a throwing setter
        /// reports its exception at once. Readers that return true from IsAsyncEnabling keep the
        /// callback in _AsyncEnablingFinished instead of calling it here.
        /// </summary>
        public void SetEnabledToTrueAsync(Action<Exception> finished)
        {
            if (IsAsyncEnabling)
            {
                _AsyncEnablingFinished = finished;
            }

            try
            {
                IsEnabled = true;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                finished(ex);
                return;
            }

            if (!IsAsyncEnabling)
            {
                finished(null);
            }
        }

        public virtual void Destroy()
        {
            _AsyncEnablingFinished = null;
        }
    }
}
