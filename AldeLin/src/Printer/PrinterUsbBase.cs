/*
 * Base for USB printer handlers; reporting Usb lets the manager match them to USB printer
 * settings.
 */
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.Printer
{
    //USB Direct Connect
    public abstract class PrinterUsbBase : PrinterBase
    {
        public override PrinterSetting.PrinterType Type
        {
            get { return PrinterSetting.PrinterType.Usb; }
        }

        protected PrinterUsbBase() { }
    }
}
