using AldeLin.About;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Card.ModifyControl;
using AldeLin.Card.Signature;
using AldeLin.Controls;
using AldeLin.Controls.CheckList;
using AldeLin.GPSTracking;
using AldeLin.Help;
using AldeLin.Information;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.List.Sort;
using AldeLin.Lock;
using AldeLin.Login;
using AldeLin.Printer;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Settings.PrinterSettings;
using AldeLin.Shortcut;
using AldeLin.Utils.StringListEditor;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// Popup page to show any C# view that is in a datatemplate on screen with a dimmed backround. Closing is down in the back button or through tapping in the dimmed background.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalDialog : PopupPage, ICloseableDialog
    {
        public ModalDialog()
        {
            // Loads the template resources and the _Content host from XAML; neither exists until
            // this runs.
            InitializeComponent();
            // The button rows and the dialog frame are built in code (ModalDialog.OneAndTwoButtonTemplates,
            // .ThreeButtonsTemplate, .PopupTemplate, .ModalContentTemplate);
            // the content views and their ModalContentSelector come from the XAML.
            Resources.Add("ModalButtonsSelector", new ModalButtonsSelector
            {
                OneTextButtonTemplate = OneButtonTemplate,
                TwoTextButtonsTemplate = TwoButtonsTemplate,
                ThreeTextButtonsTemplate = CreateButtonsTemplate()
            });
            var popupTemplate = new DataTemplate(LoadPopupTemplate);
            _Content.ContentTemplate = new PopupContentSelector
            {
                PopupTemplate = popupTemplate,
                MessageBoxTemplate = popupTemplate,
                FullScreenTemplate = CreateModalContentTemplate()
            };
        }

        /// <summary>
        /// Raised once the popup has left the popup stack, however it was closed.
        /// </summary>
        public event System.Action Closed;

        public ModalDialog(ModalViewModel modalViewModel) : this()
        {
            BindingContext = modalViewModel;
        }

        public async void CloseDialog()
        {
            await PopupHelper.Instance.Remove(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Closed?.Invoke();
        }

        /// <summary>
        /// Presses the dialog's only button, as a tap on it would.
        /// </summary>
        public void ClickOnSingletButton()
        {
            var modalViewModel = (ModalViewModel)BindingContext;
            modalViewModel.ButtonCommand.Execute(modalViewModel.Button1);
        }

        public bool HandleKeyEvent(Common.ViewModelController.MNKeyEventData data)
        {
            return ((ModalViewModel)BindingContext).HandleKeyEvent(data);
        }

        public string GetId()
        {
            // Id is the Guid Xamarin.Forms gives each element instance, so every dialog gets a
            // different string, even when two show the same template.
            return Id.ToString();
        }
    }
}
