using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Barcode.Exceptions
{
    /// <summary>
    /// Represents an exception if the barcode scanner fails to initialize using a bluetooth device. Mainly caused by timeout.
    /// </summary>
    public class BarcodeScannerInitializationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerInitializationException"/> class.
        /// </summary>
        public BarcodeScannerInitializationException()
            : base(Strings.ERROR_BARCODE_INITIALIZATION_FAILED)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerInitializationException"/> class with a custom error message.
        /// </summary>
        /// <param name="message">The error message.</param>
        public BarcodeScannerInitializationException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerInitializationException"/> class with a custom error message and inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BarcodeScannerInitializationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeScannerInitializationException"/> class with a custom inner exception.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public BarcodeScannerInitializationException(Exception innerException)
            : base(Strings.ERROR_BARCODE_INITIALIZATION_FAILED, innerException)
        { }
    }
}
