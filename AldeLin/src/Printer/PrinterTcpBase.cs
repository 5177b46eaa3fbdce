/*
 * Base for network printer handlers; reporting Tcp is what the manager checks to tell if network
 * printing is available.
 */
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.Printer
{
    //Ethernet
    public abstract class PrinterTcpBase : PrinterBase
    {
        public override PrinterSetting.PrinterType Type
        {
            get { return PrinterSetting.PrinterType.Tcp; }
        }

        protected PrinterTcpBase() { }
    }
}
