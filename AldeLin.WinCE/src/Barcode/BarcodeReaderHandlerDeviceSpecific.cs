/*
 * Supplies barcode readers of a type chosen at construction, creating each one by reflection and
 * reporting the reader as available without any check.
 */
namespace AldeLin.Barcode
{
	using System;

	using AldeLin.Resources.Strings;
	using AldeLin.Database;

	#region BarcodeReaderHandlerDeviceSpecific

	public class BarcodeReaderHandlerDeviceSpecific : BarcodeReaderHandlerDeviceBase, IBarcodeReaderHandler
	{
		/// <summary>
		/// The device's reader can be tested; it has no configuration of its own.
		/// </summary>
		public bool IsTestable { get { return true; } }
		public bool IsConfigurationChanged { get { return false; } }

		/// <summary>
		/// Static, so every instance shares it: each construction replaces the type that all
		/// handlers of this class create.
		/// </summary>
		static Type _ReaderType = null;

		public override BarcodeReaderType Type { get { return BarcodeReaderType.DeviceSpecific; } }
		public override string SettingsTitle { get { return Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC; } }

		public BarcodeReaderHandlerDeviceSpecific(Type readerType)
			: base()
		{
			_ReaderType = readerType;
		}

		#region Public Methods

		protected override BarcodeReaderAvailability CheckAvailabilityReal()
		{
			return BarcodeReaderAvailability.Yes;
		}

		protected override BarcodeReaderBase CreateReaderReal()
		{
			// The type needs a public parameterless constructor and must derive from
			// BarcodeReaderBase, otherwise this line throws.
			return (BarcodeReaderBase)Activator.CreateInstance(_ReaderType);
		}

		#endregion
	}

	#endregion
}
