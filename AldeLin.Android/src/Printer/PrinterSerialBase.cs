namespace AldeLin.Printer
{
    /// <summary>
    /// Common functionality for serial printers
    /// </summary>
    public abstract class PrinterSerialBase : PrinterBase
    {
        /// <summary>
        /// Serial printers always report Serial, whatever the settings say.
        /// </summary>
        public override PrinterSetting.PrinterType Type
        {
            get { return PrinterSetting.PrinterType.Serial; }
        }
    }
}
