/*
 * Lists saved printers in a view and handles selecting and deleting them. The constructor wires
 * the view's callbacks and loads the list. Selecting a printer opens a full-height modal settings
 * dialog for it. Deleting asks for confirmation, removes the printer by name from PrinterManager
 * and reloads the list.
 */
using System;
using System.Collections.Generic;

using AldeLin.Printer;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Settings.PrinterSettings
{    
    public class PrinterListController : ControllerBase
    {
        private IPrinterListView _View;
        private IProgressView _ProgressView;

        private List<PrinterSetting> _SavedPrinters;

        public PrinterListController(IPrinterListView view, IProgressView progressview)
            : base(view)
        {
            _View = view;
            _ProgressView = progressview;

            view.Init(OnPrinterSelected, OnPrinterDeleted);

            RefreshPrinterNames();
        }

        /// <summary>
        /// Replaces the cached list with PrinterManager's current Printers and passes it to the
        /// view; this runs at construction and after each confirmed deletion.
        /// </summary>
        public void RefreshPrinterNames()
        {
            _SavedPrinters = SessionManager.Instance.PrinterManager.Printers;
            _View.SetSavedPrinters(_SavedPrinters);
        }

        public void OnPrinterSelected(PrinterSetting printer)
        {
            var view = MNPlatform.Inst.ViewFactory.CreatePrinterSettingsView();
            var controller = new PrinterSettingsController(view, this, printer);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, String.Format("{0}: {1}", Strings.PRINT_PRINTER_SETTINGS, printer.Name), controller, controller.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
        }

        public void OnPrinterDeleted(PrinterSetting printer, object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE,
                 Strings.DELETE_QUESTION,
                 yes =>
                 {
                     // A no answer leaves both PrinterManager and the shown list untouched.
                     if (yes)
                     {
                         SessionManager.Instance.PrinterManager.Remove(printer.Name);
                         RefreshPrinterNames();
                     }
                 }, owner);
        }
    }
}
