/*
 * Adds device hooks to the reader base: by default StartDeviceScan does nothing and
 * IsScanButtonConfigurable reports false.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderDeviceBase : BarcodeReaderBase
    {
        #region Methods

        public virtual void StartDeviceScan()
        {
        }

        public virtual bool IsScanButtonConfigurable()
        {
            return false;
        }

        #endregion
    }    
}
