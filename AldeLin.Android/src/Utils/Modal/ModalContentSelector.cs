/*
 * Maps a modal's content object to the view template that displays it. Xamarin.Forms asks through
 * DataTemplateSelector, which passes the bound item to OnSelectTemplate. The override tests the
 * item's runtime type against a fixed chain of view model types and returns the matching template
 * property. The selector keeps no state beyond those properties, whose values come from wherever
 * the selector is declared.
 */
using Xamarin.Forms;

namespace AldeLin.Utils.Modal
{
	/// <summary>
	/// Adding a new modal takes three steps: a template property here, an is-check in
	/// OnSelectTemplate, and an assignment of that property where the selector is declared.
	/// </summary>
	public class ModalContentSelector : DataTemplateSelector
	{
		/// <summary>
		/// The container argument is never read, so a given item type gets the same template
		/// whatever control hosts it. A null item fails every is-test, because is yields false for
		/// null, and falls through to the final return.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Types are checked in order and the first match wins, so a type derived from an
			// earlier one gets that earlier template. Each type needs a template property set
			// where the selector is declared, or a null template is returned.
			if (item is AldeLin.About.AboutViewModel)
				return AboutTemplate;
			if (item is AldeLin.List.ListViewModel)
				return ListTemplate;
			// Card is resolved by searching AldeLin.Utils.Modal, then AldeLin.Utils, then AldeLin,
			// so it reaches AldeLin.Card only while no nearer namespace of that name exists; the
			// later checks spell out AldeLin.Card in full.
			if (item is Card.ModifyControl.TextEditorViewModel)
				return TextEditorTemplate;
			if (item is Card.ModifyControl.BooleanEditorViewModel)
				return BooleanEditorTemplate;
			// List is found by the same outward namespace search, which ends at AldeLin.List, the
			// namespace named in full in the ListViewModel check above.
			if (item is List.Sort.SortViewModel)
				return SortTemplate;
			if (item is List.Filter.FilterViewModel)
				return FilterTemplate;
			if (item is List.Filter.FilterSaveViewModel)
				return FilterSaveTemplate;
			if (item is List.Filter.FilterListViewModel)
				return FilterListTemplate;
			if (item is AldeLin.Login.LoginConfigurationListViewModel)
				return LoginConfigurationListTemplate;
			if (item is AldeLin.Login.LoginConfigurationViewModel)
				return LoginConfigurationTemplate;
			if (item is AldeLin.Shortcut.ShortcutViewModel)
				return ShortcutTemplate;
			if (item is AldeLin.Controls.CheckList.CheckListViewModel)
				return CheckListTemplate;
			if (item is AldeLin.Card.ModifyControl.DateTimePickerControlViewModel)
				return DateTimePickerControlTemplate;
			if (item is AldeLin.Card.Signature.SignatureViewModel)
				return SignatureTemplate;
			if (item is AldeLin.Card.PicturesMenuViewModel)
				return PicturesMenuTemplate;
			if (item is AldeLin.Information.InformationViewModel)
				return InformationTemplate;
			if (item is AldeLin.Help.HelpViewModel)
				return HelpTemplate;
			if (item is AldeLin.Settings.SettingsViewModel)
				return SettingsTemplate;
			if (item is AldeLin.Settings.BarcodeConfigurationViewModel)
				return BarcodeConfigurationTemplate;
			if (item is AldeLin.Utils.HtmlViewModel)
				return HtmlTemplate;
			if (item is AldeLin.About.OpenSourceLicenseViewModel)
				return OpenSourceLicenceTemplate;
			if (item is AldeLin.Settings.ButtonPressViewModel)
				return ButtonPressViewTemplate;
			if (item is AldeLin.About.AboutThisPageViewModel)
				return AboutThisPageTemplate;
			if (item is AldeLin.Controls.InputViewModel)
				return InputViewTemplate;
			if (item is AldeLin.Settings.PrinterSettings.PrinterListViewModel)
				return PrinterListViewTemplate;
			if (item is AldeLin.Settings.PrinterSettings.PrinterSettingsViewModel)
				return PrinterSettingsViewTemplate;
			if (item is AldeLin.Help.LoginHelpViewModel)
				return LoginHelpViewTemplate;
			if (item is AldeLin.Settings.BarcodeDeviceSpecificSettingsViewModel)
				return BarcodeDeviceSpecificSettingsViewTemplate;
			if (item is AldeLin.Printer.PrintQuantityViewModel)
				return PrintQuantityViewTemplate;
			if (item is AldeLin.GPSTracking.GPSPositionViewModel)
				return GPSPositionViewTemplate;
			if (item is AldeLin.Settings.RFIDTestSettingsViewModel)
				return RFIDTestSettingsViewTemplate;
			if (item is AldeLin.RFID.RFIDTagLocatorViewModel)
				return RFIDTagLocatorViewTemplate;
			if (item is AldeLin.Settings.RFIDConfigureViewModel)
				return RFIDConfigureViewTemplate;
			if (item is AldeLin.RFID.RFIDReaderConfigurationViewModel)
				return RFIDReaderConfigurationViewTemplate;
			// Utils resolves to AldeLin.Utils, the parent of this file's own namespace.
			if (item is Utils.StringListEditor.StringListEditorViewModel)
				return StringListEditorViewTemplate;
			if (item is Utils.StringListEditor.StringListItemEditorViewModel)
				return StringListItemEditorViewTemplate;
			if (item is Settings.BarcodeTestViewModel)
				return BarcodeTestViewTemplate;
			if (item is Lock.LockViewModel)
				return LockViewTemplate;
			if (item is Barcode.CameraBarcodeScannerViewModel)
				return CameraBarcodeScannerTemplate;
			// The unqualified name is looked up first in AldeLin.Utils.Modal and then in each
			// enclosing namespace, plus Xamarin.Forms through the using directive.
			if (item is MessageBoxWithCheckboxViewModel)
				return MessageBoxWithCheckboxTemplate;
			// Unlisted view model types get no content template; ContentControl then dereferences
			// the null result.
			return null;
		}


		/// <summary>
		/// Each property is a plain auto-property with no default value. A template left unassigned
		/// stays null, and OnSelectTemplate then returns that null for its view model type.
		/// </summary>
		public DataTemplate ListTemplate { get; set; }
		public DataTemplate TextEditorTemplate { get; set; }
		public DataTemplate BooleanEditorTemplate { get; set; }
		public DataTemplate SortTemplate { get; set; }
		public DataTemplate FilterTemplate { get; set; }
		public DataTemplate FilterSaveTemplate { get; set; }
		public DataTemplate FilterListTemplate { get; set; }
		public DataTemplate LoginConfigurationListTemplate { get; set; }
		public DataTemplate LoginConfigurationTemplate { get; set; }
		/// <summary>
		/// MapTemplate and BarcodeTemplate are never returned by OnSelectTemplate.
		/// </summary>
		public DataTemplate MessageBoxWithCheckboxTemplate { get; set; }
		public DataTemplate CheckListTemplate { get; set; }
		public DataTemplate AboutTemplate { get; set; }
		public DataTemplate DateTimePickerControlTemplate { get; set; }
		public DataTemplate SignatureTemplate { get; set; }
		public DataTemplate PicturesMenuTemplate { get; set; }
		public DataTemplate InformationTemplate { get; set; }
		public DataTemplate MapTemplate { get; set; }
		public DataTemplate HelpTemplate { get; set; }
		public DataTemplate ShortcutTemplate { get; set; }
		public DataTemplate BarcodeTemplate { get; set; }
		public DataTemplate SettingsTemplate { get; set; }
		public DataTemplate BarcodeConfigurationTemplate { get; set; }
		public DataTemplate HtmlTemplate { get; set; }
		/// <summary>
		/// The property is spelled Licence, while its view model is OpenSourceLicenseViewModel. Any
		/// assignment must match the property's spelling.
		/// </summary>
		public DataTemplate OpenSourceLicenceTemplate { get; set; }
		public DataTemplate ButtonPressViewTemplate { get; set; }
		public DataTemplate AboutThisPageTemplate { get; set; }
		public DataTemplate InputViewTemplate { get; set; }

		/// <summary>
		/// The properties from here down map one-to-one to the later checks in OnSelectTemplate,
		/// running from PrinterListViewModel through CameraBarcodeScannerViewModel.
		/// </summary>
		public DataTemplate PrinterListViewTemplate { get; set; }
		public DataTemplate PrinterSettingsViewTemplate { get; set; }
		public DataTemplate LoginHelpViewTemplate { get; set; }
		public DataTemplate BarcodeDeviceSpecificSettingsViewTemplate { get; set; }
		public DataTemplate PrintQuantityViewTemplate { get; set; }
		public DataTemplate GPSPositionViewTemplate { get; set; }
		public DataTemplate RFIDTestSettingsViewTemplate { get; set; }
		public DataTemplate RFIDTagLocatorViewTemplate { get; set; }
		public DataTemplate RFIDConfigureViewTemplate { get; set; }
		public DataTemplate RFIDReaderConfigurationViewTemplate { get; set; }
		public DataTemplate StringListEditorViewTemplate { get; set; }
		public DataTemplate StringListItemEditorViewTemplate { get; set; }
		public DataTemplate BarcodeTestViewTemplate { get; set; }
		public DataTemplate LockViewTemplate { get; set; }
		/// <summary>
		/// These properties raise no change notification. Assigning one after content has been
		/// built does not re-run selection, because OnSelectTemplate reads the properties only when
		/// it is called.
		/// </summary>
		public DataTemplate CameraBarcodeScannerTemplate { get; set; }
	}
}
