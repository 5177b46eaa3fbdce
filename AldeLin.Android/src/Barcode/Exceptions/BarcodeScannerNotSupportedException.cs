/*
 * Exception for a device without barcode scanner support; when no message is given, or the message
 * is null, it uses the localized ERROR_BARCODE_NOT_SUPPORTED text.
 */
using System;
using AldeLin.Resources.Strings;

namespace AldeLin.Barcode.Exceptions
{
	public class BarcodeScannerNotSupportedException : Exception
	{
		public BarcodeScannerNotSupportedException()
			: base(Strings.ERROR_BARCODE_NOT_SUPPORTED)
		{
		}

		public BarcodeScannerNotSupportedException(string message)
			: base(message ?? Strings.ERROR_BARCODE_NOT_SUPPORTED)
		{
		}

		/// <summary>
		/// Unlike the one-argument form, this passes a null message through with no fallback.
		/// </summary>
		public BarcodeScannerNotSupportedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
