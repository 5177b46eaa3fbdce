/*
 * Intermediate handler type that adds no members to the handler base.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerDeviceBase : BarcodeReaderHandlerBase
    {
    }    
}
