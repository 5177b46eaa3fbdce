using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Exception thrown when the barcode is too long for the selected field
    /// </summary>
    public class BarcodeTooLongException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeTooLongException"/> class.
        /// </summary>
        /// <param name="barcode">The barcode.</param>
        /// <param name="field">The field.</param>
        /// <param name="length">The length.</param>
        public BarcodeTooLongException(string barcode, string field, int length)
            : base(string.Format(Strings.ERROR_BARCODE_TOO_LONG_FOR_FIELD, barcode, field, length))
        { }
    }
}
