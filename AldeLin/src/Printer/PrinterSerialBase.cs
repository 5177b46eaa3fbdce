/*
 * Base for serial-link printer handlers; reporting Serial lets the manager match them to serial
 * printer settings.
 */
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.Printer
{
    //Serial connection for printer
    public abstract class PrinterSerialBase : PrinterBase
    {
        public override PrinterSetting.PrinterType Type
        {
            get { return PrinterSetting.PrinterType.Serial; }
        }

        protected PrinterSerialBase() { }
    }
}
