using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Barcode.Exceptions
{
    /// <summary>
    /// Represents an exception that should be thrown when barcode is not valid against the regex pattern
    /// </summary>
    public class RegExBarcodeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegExBarcodeException"/> class with default vales.
        /// </summary>
        public RegExBarcodeException()
        {
        }
    }
}
