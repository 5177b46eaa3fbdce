/*
 * Base for barcode readers: a subclass reports each read through OnTagRead, which raises
 * BarcodeScanned, and disposal comes from the Disposable base.
 */
using System;
using System.Linq;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderBase : Disposable
    {
        #region event

        /// <summary>
        /// First parameter contains the rawValue, the second contains the original characters sent from device.
        /// </summary>
        public event Action<string, string> BarcodeScanned;
                
        #endregion

        #region Fields

        public virtual bool IsEnabled { get; set; }

        #endregion

        #region Methods
                
        /// <summary>
        /// The raw bytes are not passed on, so subscribers get only the decoded text and the
        /// device's original characters. Copying the delegate first keeps the null check and the
        /// call on the same handler list.
        /// </summary>
        protected virtual void OnTagRead(string text, byte[] raw, string originalCharacters)
        {
            Action<string, string> handler = BarcodeScanned;
            if (handler != null) handler(text, originalCharacters);
        }        

        #endregion
    }    
}
