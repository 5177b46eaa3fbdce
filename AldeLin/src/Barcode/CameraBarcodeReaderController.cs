/*
 * Only passes its view to the base controller and adds no behaviour of its own.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Barcode
{
    public class CameraBarcodeReaderController : ControllerWithViewBase
    {
        public CameraBarcodeReaderController(IViewBase view)
            : base(view)
        {
        }
    }
}
