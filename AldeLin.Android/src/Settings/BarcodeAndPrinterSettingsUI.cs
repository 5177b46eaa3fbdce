/*
 * View contracts for the barcode and printer settings screens. The barcode configuration view is
 * driven step by step: Init sets serial mode and the continue callback, each BarcodeConfigStep
 * changes the label, the button and whether the barcode box is editable, and scanned text is read
 * back through BarcodeText. Other views cover point-of-service scanner discovery, key capture for
 * shortcuts, device-specific intent fields and saved printers.
 */
using AldeLin.Android;
using AldeLin.Barcode;
using Microsoft.WindowsAzure.MobileServices;
using AldeLin.Pages;
using AldeLin.Printer;
using AldeLin.Resources;
using System;
using System.Collections.Generic;
using AldeLin.Utils;
using Android.Bluetooth;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
	/// <summary>
	/// Steps are declared in wizard order, InitSerial 0 through Finished 8. Reordering members
	/// changes their numeric values.
	/// </summary>
	public enum BarcodeConfigStep { InitSerial, ScanSerial, ScanBarcodeNumbers, ScanBarcodeLowerCase, ScanBarcodeUpperCase, ScanBarcodeSpecial, ScanBarcodeCustom, CorrectBarcodeCustom, Finished }

	public interface IBarcodeConfigurationView : IViewBase
	{
		/// <summary>
		/// The isSerial flag picks serial mode, and the callback fires when the user continues
		/// after a scan.
		/// </summary>
		void Init(bool isSerial, Action barcodeScannedContinueClicked);
		/// <summary>
		/// One call sets the whole step state, including whether the user may type into the barcode
		/// box.
		/// </summary>
		void SetBarcodeConfigStep(BarcodeConfigStep step, string labelText, string buttonText, bool IsBarcodeTextboxReadonly);
		void AppendToTextLabel(string text);

		SerialSettings SerialSettings { get; }
		string BarcodeText { get; set; }
		void SetFocusToBarcodeTextBox();
	}

	public interface IPointOfServiceView : IProgressView
	{
		List<PointOfServiceDevice> DiscoveredScanners { get; set; }
		PointOfServiceDevice SelectedDevice { get; set; }
		/// <summary>
		/// The refresh callback is supplied by the caller, and discovered and selected devices are
		/// exchanged through the two properties.
		/// </summary>
		void Init(Action refresh);
	}

	public interface IButtonPressView : IViewBase
	{
		/// <summary>
		/// Pressed keys are reported to the supplied callback as integer codes.
		/// </summary>
		void SetKeyPressed(Action<int> keyPressed);
		void SetShortcutName(String shortcutName);
	}

	public interface IBarcodeDeviceSpecificSettingsView : IViewBase
	{
		String Action { get; set; }
		String Category { get; set; }
		String DataID { get; set; }
	}
}

namespace AldeLin.Settings.PrinterSettings
{
	public interface IPrinterListView : IViewBase
	{
		/// <summary>
		/// The delete callback receives the printer and an extra object alongside it.
		/// </summary>
		void Init(Action<PrinterSetting> printerSelectedAction, Action<PrinterSetting, Object> printerDeletedAction);
		void SetSavedPrinters(List<PrinterSetting> PrinterNames);
	}
}
