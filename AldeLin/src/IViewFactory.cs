/*
 * Factory for the app's views. Each method returns one view interface, so callers depend on
 * interfaces rather than concrete view classes. Card and list views take an index, and the lookup
 * list returns the same IListView without one.
 */
using AldeLin.About;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Card.ModifyControl;
using AldeLin.Card.Signature;
using AldeLin.Controls.CheckList;
using AldeLin.GPSTracking;
using AldeLin.Help;
using AldeLin.Home;
using AldeLin.Information;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.List.Sort;
using AldeLin.Login;
using AldeLin.Printer;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Settings.PrinterSettings;
using AldeLin.Shortcut;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.StringListEditor;

namespace AldeLin
{
    public interface IViewFactory
    {
        ICardView CreateCardView(int index);

        IListView CreateListView(int index);

        /// <summary>
        /// Returns the same IListView type as CreateListView but takes no index.
        /// </summary>
        IListView CreateLookupListView();

        ISynchronizationView CreateSynchronizationView();

        IHomeView CreateHomeView();

        IFilterView CreateFilterView();

        IFilterListView CreateFilterListView();

        ILoginConfigurationListView CreateLoginConfigurationListView();

        ILoginConfigurationView CreateLoginConfigurationView();

        IFilterSaveView CreateFilterSaveView();

        IAboutView CreateAboutView();

        IOpenSourceLicenseView CreateOpenSourceLicenseView();

        ISortView CreateSortView();

        /// <summary>
        /// The check list and the editors below each have a matching Init on their interface.
        /// </summary>
        ICheckListView CreateCheckListView();

        IHtmlView CreateHtmlView();

        IPicturesMenuView CreatePicturesMenuView();

        ITextEditorView CreateTextEditorView();

        IDateEditorView CreateDateEditorView();

        ITimeEditorView CreateTimeEditorView();

        IDateTimeEditorView CreateDateTimeEditorView();

        IBooleanEditorView CreateBooleanEditorView();

        IInformationView CreateInformationView();

        IHelpView CreateHelpView();

        /// <summary>
        /// The barcode, printer and RFID settings views have their own factory methods below.
        /// </summary>
        ISettingsView CreateSettingsView();

        ISignatureView CreateSignatureView();

        IButtonPressView CreateButtonPressView();

        IBarcodeConfigurationView CreateBarcodeConfigurationView();

        IShortcutView CreateShortcutView();

        IAboutThisPageView CreateAboutThisPageView();

        /// <summary>
        /// Qualified as Controls.IInputView, the input dialog view.
        /// </summary>
        Controls.IInputView CreateInputView();

        IPrinterSettingsView CreatePrinterSettingsView();

        IPrinterListView CreatePrinterListView();

        /// <summary>
        /// Returns Login.ILoginHelp, qualified by namespace.
        /// </summary>
        Login.ILoginHelp CreateLoginHelpView();

        IBarcodeDeviceSpecificSettingsView CreateBarcodeDeviceSpeicifcSettingsView();

        /// <summary>
        /// Returns an IReaderDevicePickerView.
        /// </summary>
        IReaderDevicePickerView CreatePointOfServiceView();
        IPrintQuantityView CreatePrintQuantityView();
        IGPSPositionView CreateGPSPositionView();

        /// <summary>
        /// Four RFID views follow: test settings, tag locator, configure and reader configuration.
        /// </summary>
        IRFIDTestSettingsView CreateRFIDTestSettingsView();

        IRFIDTagLocatorView CreateRFIDTagLocatorView();

        IRFIDConfigureView CreateRFIDConfigureView();

        IRFIDReaderConfigurationView CreateRFIDReaderConfigurationView();

        /// <summary>
        /// Editor for a string list. The next method creates the editor for a single item of it.
        /// </summary>
        IStringListEditorView CreateStringListEditorView();

        IStringListItemEditorView CreateStringListItemEditorView();

        IBarcodeTestView CreateBarcodeTestView();
        
        /// <summary>
        /// Uses the fully qualified AldeLin.Lock.ILockView type.
        /// </summary>
        AldeLin.Lock.ILockView CreateLockView();
    }
}
