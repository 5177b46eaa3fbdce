/*
 * Answers each request of the view factory interface by constructing a view model class that
 * itself implements the requested view interface, so callers receive the model and use it as the
 * view. No method reads a field or an earlier result, and the factory holds no state, so calls can
 * come in any order and from any number of callers. Most interfaces have a class of their own, but
 * the date, time and date-time editors share one picker view model. The card and list pages get
 * classes named for Android. One request has no answer here and throws instead.
 */
using AldeLin.About;
using AldeLin.Card;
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
    /// <summary>
    /// Maps each view interface to its Android view model. The pages shown in the page strip get
    /// their Forms page from the pages view; the others are shown by the modal dialog handler,
    /// which picks the content for the view model. Every call builds a new instance.
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        /// <summary>
        /// The index is accepted but never read, so card views requested for index 0 and index 3
        /// come out identical; any difference between pages has to be set on the returned object
        /// afterwards.
        /// </summary>
        public ICardView CreateCardView(int index)
        {
            return new AndroidCardViewModel();
        }

        /// <summary>
        /// As with cards, the index plays no part, and each call yields an unconfigured Android
        /// list view model.
        /// </summary>
        public IListView CreateListView(int index)
        {
            return new AndroidListViewModel();
        }

        /// <summary>
        /// Lookup lists get the plain ListViewModel, not the Android list view model that
        /// CreateListView returns, even though both answer IListView.
        /// </summary>
        public IListView CreateLookupListView()
        {
            return new ListViewModel();
        }

        /// <summary>
        /// Synchronization and home views take no arguments, so nothing about the session or the
        /// current page reaches the new view model through this call.
        /// </summary>
        public ISynchronizationView CreateSynchronizationView()
        {
            return new SynchronizationViewModel();
        }

        public IHomeView CreateHomeView()
        {
            return new HomeViewModel();
        }

        public IFilterView CreateFilterView()
        {
            return new FilterViewModel();
        }

        public IFilterListView CreateFilterListView()
        {
            return new FilterListViewModel();
        }

        public ILoginConfigurationListView CreateLoginConfigurationListView()
        {
            return new LoginConfigurationListViewModel();
        }

        public ILoginConfigurationView CreateLoginConfigurationView()
        {
            return new LoginConfigurationViewModel();
        }

        public IFilterSaveView CreateFilterSaveView()
        {
            return new FilterSaveViewModel();
        }

        public IAboutView CreateAboutView()
        {
            return new AboutViewModel();
        }

        public IOpenSourceLicenseView CreateOpenSourceLicenseView()
        {
            return new OpenSourceLicenseViewModel();
        }

        public ISortView CreateSortView()
        {
            return new SortViewModel();
        }

        public ICheckListView CreateCheckListView()
        {
            return new CheckListViewModel();
        }

        public IHtmlView CreateHtmlView()
        {
            return new HtmlViewModel();
        }

        public IPicturesMenuView CreatePicturesMenuView()
        {
            return new PicturesMenuViewModel();
        }

        public ITextEditorView CreateTextEditorView()
        {
            return new TextEditorViewModel();
        }

        /// <summary>
        /// The date, time and date-time editors all return DateTimePickerControlViewModel, so that
        /// one class implements all three interfaces; no argument tells it which kind was asked
        /// for.
        /// </summary>
        public IDateEditorView CreateDateEditorView()
        {
            return new DateTimePickerControlViewModel();
        }

        public ITimeEditorView CreateTimeEditorView()
        {
            return new DateTimePickerControlViewModel();
        }

        public IDateTimeEditorView CreateDateTimeEditorView()
        {
            return new DateTimePickerControlViewModel();
        }

        public IBooleanEditorView CreateBooleanEditorView()
        {
            return new BooleanEditorViewModel();
        }

        public IInformationView CreateInformationView()
        {
            return new InformationViewModel();
        }

        public IHelpView CreateHelpView()
        {
            return new HelpViewModel();
        }

        public ISettingsView CreateSettingsView()
        {
            return new SettingsViewModel();
        }

        public ISignatureView CreateSignatureView()
        {
            return new SignatureViewModel();
        }

        public IButtonPressView CreateButtonPressView()
        {
            return new ButtonPressViewModel();
        }

        public IBarcodeConfigurationView CreateBarcodeConfigurationView()
        {
            return new BarcodeConfigurationViewModel();
        }

        public IShortcutView CreateShortcutView()
        {
            return new ShortcutViewModel();
        }

        public IAboutThisPageView CreateAboutThisPageView()
        {
            return new AboutThisPageViewModel();
        }

        /// <summary>
        /// Controls.IInputView and Controls.InputViewModel are written with their namespace, as are
        /// the Lock types at the end, while every other type here is named through the using
        /// directives.
        /// </summary>
        public Controls.IInputView CreateInputView()
        {
            return new Controls.InputViewModel();
        }

        public IPrinterSettingsView CreatePrinterSettingsView()
        {
            return new PrinterSettingsViewModel();
        }

        public IPrinterListView CreatePrinterListView()
        {
            return new PrinterListViewModel();
        }

        public ILoginHelp CreateLoginHelpView()
        {
            return new LoginHelpViewModel();
        }

        public IBarcodeDeviceSpecificSettingsView CreateBarcodeDeviceSpeicifcSettingsView()
        {
            return new BarcodeDeviceSpecificSettingsViewModel();
        }

        /// <summary>
        /// Android has no reader device picker: the readers are chosen in the barcode settings.
        /// </summary>
        public IReaderDevicePickerView CreatePointOfServiceView()
        {
            // Every call ends in this exception, so this method never returns a view and no reader
            // device picker can be created through this factory.
            throw new System.NotImplementedException();
        }

        public IPrintQuantityView CreatePrintQuantityView()
        {
            return new PrintQuantityViewModel();
        }

        public IGPSPositionView CreateGPSPositionView()
        {
            return new GPSPositionViewModel();
        }

        /// <summary>
        /// The four RFID interfaces each map to a distinct view model class; none of them shares an
        /// instance or a class with another.
        /// </summary>
        public IRFIDTestSettingsView CreateRFIDTestSettingsView()
        {
            return new RFIDTestSettingsViewModel();
        }

        public IRFIDTagLocatorView CreateRFIDTagLocatorView()
        {
            return new RFIDTagLocatorViewModel();
        }

        public IRFIDConfigureView CreateRFIDConfigureView()
        {
            return new RFIDConfigureViewModel();
        }

        public IRFIDReaderConfigurationView CreateRFIDReaderConfigurationView()
        {
            return new RFIDReaderConfigurationViewModel();
        }

        /// <summary>
        /// The string list editor and its item editor are separate view models; building one does
        /// not build or link the other.
        /// </summary>
        public IStringListEditorView CreateStringListEditorView()
        {
            return new StringListEditorViewModel();
        }

        public IStringListItemEditorView CreateStringListItemEditorView()
        {
            return new StringListItemEditorViewModel();
        }

        public IBarcodeTestView CreateBarcodeTestView()
        {
            return new BarcodeTestViewModel();
        }

        /// <summary>
        /// A new lock view model is made on each call, so two requests for the lock view yield two
        /// independent objects.
        /// </summary>
        public Lock.ILockView CreateLockView()
        {
            return new Lock.LockViewModel();
        }
    }
}
