/*
 * Saved printer list: SetSavedPrinters fills it, and selection and deletion come back through the
 * Init callbacks.
 */
using AldeLin.Printer;
using System;
using System.Collections.Generic;

namespace AldeLin.Settings.PrinterSettings
{
    public interface IPrinterListView : IViewBase
    {
        void Init(Action<PrinterSetting> printerSelectedAction, Action<PrinterSetting, object> printerDeletedAction, string deleteImagePath);

        void SetSavedPrinters(List<PrinterSetting> PrinterNames);
    }
}
