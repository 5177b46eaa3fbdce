/*
 * Fixes the printer type to Usb for every printer derived from this base.
 */
namespace AldeLin.Printer
{
    public abstract class PrinterUsbBase : PrinterBase
    {
        public override PrinterSetting.PrinterType Type
        {
            get { return PrinterSetting.PrinterType.Usb; }
        }
    }
}
