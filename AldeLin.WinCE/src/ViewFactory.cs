/*
 * Maps each view interface the application asks for to a concrete WinCE form or control, so
 * callers depend only on the interfaces and this class picks the implementation. Every method
 * builds a fresh instance per call, with no caching and no shared state, so two calls give two
 * separate views and the caller holds each one. Several methods throw NotImplementedException
 * instead of returning a view, so a caller that reaches one of them fails at the moment of the
 * request rather than later.
 */
using System;
using Microsoft;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Information;
using AldeLin.Login;
using AldeLin.Settings;
using AldeLin.About;
using AldeLin.Card.Signature;
using AldeLin.List.Sort;
using AldeLin.Card.ModifyControl;

namespace AldeLin
{
    /// <summary>
    /// Has no fields, so the members in the region below are its whole behaviour and can be called
    /// in any order and any number of times.
    /// </summary>
    class ViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// The index argument is not read, so index 0 and index 5 both get a new CardForm; any
        /// per-index difference must come from how the caller sets up the returned view.
        /// </summary>
        public Card.ICardView CreateCardView(int index)
        {
            return new Card.CardForm();
        }

        /// <summary>
        /// As with cards, index is ignored and every call yields a new ListForm.
        /// </summary>
        public IListView CreateListView(int index)
        {
            return new ListForm();
        }

        /// <summary>
        /// Lookup lists share the IListView contract with ordinary lists but get RelatedListForm,
        /// so code written against IListView works with either form.
        /// </summary>
        public IListView CreateLookupListView()
        {
            return new RelatedListForm();
        }

        public Synchronization.ISynchronizationView CreateSynchronizationView()
        {
            return new Synchronization.SynchronizationForm();
        }

        public Home.IHomeView CreateHomeView()
        {
            return new Home.HomeForm();
        }

        public List.Filter.IFilterView CreateFilterView()
        {
            return new FilterForm();
        }

        public List.Filter.IFilterListView CreateFilterListView()
        {
            return new FilterListForm();
        }

        public ILoginConfigurationListView CreateLoginConfigurationListView()
        {
            return new LoginConfigurationListForm();
        }

        public ILoginConfigurationView CreateLoginConfigurationView()
        {
            return new LoginConfigurationForm();
        }

        public List.Filter.IFilterSaveView CreateFilterSaveView()
        {
            return new FilterSaveForm();
        }

        public About.IAboutView CreateAboutView()
        {
            return new AboutForm();
        }

        /// <summary>
        /// Throws NotImplementedException on every call, so the open-source license view cannot be
        /// obtained from this factory.
        /// </summary>
        public About.IOpenSourceLicenseView CreateOpenSourceLicenseView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The returned SortForm lives in AldeLin.Sort, not in the List.Sort namespace of the
        /// ISortView interface it satisfies.
        /// </summary>
        public List.Sort.ISortView CreateSortView()
        {
            return new AldeLin.Sort.SortForm();
        }

        public Controls.CheckList.ICheckListView CreateCheckListView()
        {
            return new Controls.CheckList.CheckListControl();
        }

        public Utils.IHtmlView CreateHtmlView()
        {
            return new Utils.HtmlControl();
        }

        public Card.IPicturesMenuView CreatePicturesMenuView()
        {
            return new Card.PicturesMenuControl();
        }

        public Card.ModifyControl.ITextEditorView CreateTextEditorView()
        {
            return new Card.ModifyControl.TextControl();
        }

        /// <summary>
        /// The date, time and date-time editor methods all create DateTimeControl, so that one
        /// control implements all three editor interfaces; each call still gives its own instance,
        /// and what the three editors differ in cannot come from this factory.
        /// </summary>
        public Card.ModifyControl.IDateEditorView CreateDateEditorView()
        {
            return new Card.ModifyControl.DateTimeControl();
        }

        public Card.ModifyControl.ITimeEditorView CreateTimeEditorView()
        {
            return new Card.ModifyControl.DateTimeControl();
        }

        public Card.ModifyControl.IDateTimeEditorView CreateDateTimeEditorView()
        {
            return new Card.ModifyControl.DateTimeControl();
        }

        public Card.ModifyControl.IBooleanEditorView CreateBooleanEditorView()
        {
            return new Card.ModifyControl.BoolControl();
        }

        public AldeLin.Information.IInformationView CreateInformationView()
        {
            return new AldeLin.Information.InformationForm();
        }

        public AldeLin.Help.IHelpView CreateHelpView()
        {
            return new AldeLin.Help.HelpForm();
        }

        public Settings.ISettingsView CreateSettingsView()
        {
            return new AldeLin.Settings.SettingForm();
        }

        public AldeLin.Card.Signature.ISignatureView CreateSignatureView()
        {
            return new AldeLin.Card.Signature.SignatureForm();
        }

        public Settings.IButtonPressView CreateButtonPressView()
        {
            return new Settings.ButtonPressForm();
        }

        public Settings.IBarcodeConfigurationView CreateBarcodeConfigurationView()
        {
            return new AldeLin.Settings.BarcodeConfigurationForm();
        }

        public Shortcut.IShortcutView CreateShortcutView()
        {
            return new Shortcut.ShortcutUserControl();
        }

        public About.IAboutThisPageView CreateAboutThisPageView()
        {
            return new About.AboutThisPageForm();
        }

        public AldeLin.Settings.PrinterSettings.IPrinterSettingsView CreatePrinterSettingsView()
        {
            return new AldeLin.Settings.PrinterSettings.PrinterSettingForm();
        }

        public Controls.IInputView CreateInputView()
        {
            return new Controls.InputForm();
        }

        public AldeLin.Settings.PrinterSettings.IPrinterListView CreatePrinterListView()
        {
            return new AldeLin.Settings.PrinterSettings.PrinterListForm();
        }

        /// <summary>
        /// Returns HelpLoginForm typed as ILoginHelp, the only creator here whose return interface
        /// is not named as a view.
        /// </summary>
        public ILoginHelp CreateLoginHelpView()
        {
            return new Help.HelpLoginForm();
        }

        /// <summary>
        /// Throws NotImplementedException on every call; the name is spelled as the interface
        /// declares it, so changing the spelling here alone would stop it matching the IViewFactory
        /// member.
        /// </summary>
        public AldeLin.Settings.IBarcodeDeviceSpecificSettingsView CreateBarcodeDeviceSpeicifcSettingsView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotImplementedException, so a point-of-service view cannot be created on this
        /// platform; nor can the RFID, GPS position, string list, barcode test and
        /// lock views below: this platform has none of them.
        /// </summary>
        public AldeLin.Settings.IReaderDevicePickerView CreatePointOfServiceView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the creators on either side, this returns a real form, so print quantity prompts
        /// work on this platform.
        /// </summary>
        public AldeLin.Printer.IPrintQuantityView CreatePrintQuantityView()
        {
            return new AldeLin.Printer.PrintQuantityForm();
        }

        /// <summary>
        /// Throws NotImplementedException, so GPS position display has no view from this factory.
        /// </summary>
        public AldeLin.GPSTracking.IGPSPositionView CreateGPSPositionView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The four RFID creators that follow all throw NotImplementedException whenever called.
        /// </summary>
        public AldeLin.Settings.IRFIDTestSettingsView CreateRFIDTestSettingsView()
        {
            throw new NotImplementedException();
        }

        public AldeLin.RFID.IRFIDTagLocatorView CreateRFIDTagLocatorView()
        {
            throw new NotImplementedException();
        }

        public AldeLin.Settings.IRFIDConfigureView CreateRFIDConfigureView()
        {
            throw new NotImplementedException();
        }

        public AldeLin.RFID.IRFIDReaderConfigurationView CreateRFIDReaderConfigurationView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both string list editor creators throw NotImplementedException, so neither the list
        /// editor nor its item editor can be opened here.
        /// </summary>
        public AldeLin.Utils.StringListEditor.IStringListEditorView CreateStringListEditorView()
        {
            throw new NotImplementedException();
        }

        public AldeLin.Utils.StringListEditor.IStringListItemEditorView CreateStringListItemEditorView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws NotImplementedException on every call, so barcode testing has no view here.
        /// </summary>
        public AldeLin.Settings.IBarcodeTestView CreateBarcodeTestView()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a new LockForm on each call, unlike the throwing creators above it.
        /// </summary>
        public AldeLin.Lock.ILockView CreateLockView()
        {
            return new AldeLin.Lock.LockForm();
        }
        #endregion
    }

}
