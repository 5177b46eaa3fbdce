using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Barcode.Exceptions
{
    /// <summary>
    /// Represents an exception if barcode reading using live camera OR bluetooth device is not supported.
    /// </summary>
    public class BarcodeScannerNotSupportedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerNotSupportedException"/> class.
        /// </summary>
        public BarcodeScannerNotSupportedException() : base(Strings.ERROR_BARCODE_NOT_SUPPORTED)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerNotSupportedException"/> class with a custom error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public BarcodeScannerNotSupportedException(string message) : base(message ?? Strings.ERROR_BARCODE_NOT_SUPPORTED)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerNotSupportedException"/> class with a custom error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">Gets the inner exception.</param>
        public BarcodeScannerNotSupportedException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
