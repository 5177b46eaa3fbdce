/*
 * Controller for the list of saved printers. It wires the select and delete callbacks into the
 * view and loads the printers from the session's printer manager. Selecting a printer opens a
 * full-height settings dialog for it, and deleting one happens only after a yes answer.
 */
using AldeLin.Printer;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Settings.PrinterSettings
{
    public class PrinterListController : ControllerBase
    {
        private IPrinterListView _View;
        private List<PrinterSetting> _SavedPrinters;

        public PrinterListController(IPrinterListView view) : base(view)
        {
            _View = view;

            view.Init(OnPrinterSelected, OnPrinterDeleted,
                IconFactory.Instance.GetAppImagePath(AppImageType.delete, IconViewType.DialogContent));

            RefreshPrinterNames();
        }
        public void RefreshPrinterNames()
        {
            // The manager's current list is handed to the view on every refresh, including after a
            // save in the settings dialog.
            _SavedPrinters = SessionManager.Instance.PrinterManager.Printers;
            _View.SetSavedPrinters(_SavedPrinters);
        }

        public void OnPrinterSelected(PrinterSetting printer)
        {
            var controller = new PrinterSettingsController(MNPlatform.Inst.ViewFactory.CreatePrinterSettingsView(), this, printer);

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, $"{Strings.PRINT_PRINTER_SETTINGS}: {printer.Name}",
                controller, controller.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// Nothing is removed unless the user answers yes. The list is reloaded afterwards so the
        /// view drops the deleted entry.
        /// </summary>
        public void OnPrinterDeleted(PrinterSetting printer, object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.DELETE_QUESTION, (yes) =>
            {
                if (yes)
                {
                    SessionManager.Instance.PrinterManager.Remove(printer.Name);
                    RefreshPrinterNames();
                }
            }, owner);
        }
    }
}
