/*
 * Keeps the user's saved printer settings in an XML file and sends ZPL text to printers through
 * platform handlers. Load picks the file (moving an old-named file to the new name) and fills
 * Printers, and it also sets the path that Save, Add and Remove write to, so it runs first. The
 * static members cache the platform's handlers and choose one by a setting's connection type.
 * PrepareToPrint reads the printer and copy count stored per login under a caller's id. It either
 * prints at once or opens a modal dialog whose choices are stored again before printing.
 */
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AldeLin.Printer
{
    public class PrinterManager
    {
        //Originaly misspelled file name
        const string MISSPELLED_FILE_NAME = "PrintersConfiguartion.xml";
        public const string FILE_NAME = "Printers.xml";

        /// <summary>
        /// In-memory list of saved printers; Load clears and refills it, and Add and Remove write
        /// the whole list back at once.
        /// </summary>
        public List<PrinterSetting> Printers { get; set; }

        /// <summary>
        /// Token in a print template that Print(path, ...) replaces with the number of copies.
        /// </summary>
        const string PRINT_QUANTITY = "{###Number_of_copies###}";
        /// <summary>
        /// Suffixes added to a caller's rememberId to make per-login setting keys, e.g. "Label"
        /// gives "LabelPrinterName" and "LabelPrintQuantity"; the bare rememberId key holds the
        /// remember flag.
        /// </summary>
        const string PRINTER_NAME_ID = "PrinterName";
        const string PRINT_QUANTITY_ID = "PrintQuantity";
        /// <summary>
        /// Static, so it is filled on the first GetAvailablePrinterHandlers call and shared by
        /// every instance after that.
        /// </summary>
        static IList<PrinterBase> _AvailablePrinterHandlers;

        string _FilePath;

        public PrinterManager()
        {
            Printers = new List<PrinterSetting>();
        }

        public void Load()
        {
            Printers.Clear();

            bool fileWasMisspelled = false;
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(MISSPELLED_FILE_NAME))
                fileWasMisspelled = true;

            // The old name wins whenever that file exists, even if a new-named file exists too.
            _FilePath = fileWasMisspelled ? MISSPELLED_FILE_NAME : FILE_NAME;
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
                {
                    // Returning here also skips the migration below, so an empty old-named file
                    // stays where it is.
                    if (stream.Length == 0)
                        return;
                    var xml = PrinterXml.ReadFrom(stream);
                    foreach (var device in xml.Printers)
                        Printers.Add((PrinterSetting)device);
                }
            }

            // Migration
            if (fileWasMisspelled)
            {
                // Migration writes the loaded list under the new name and deletes the old file
                // only after that write succeeds. If Save throws, the path goes back to the old
                // name so later saves hit the file that still exists.
                _FilePath = FILE_NAME;
                try
                {
                    Save();
                }
                catch (Exception)
                {
                    _FilePath = MISSPELLED_FILE_NAME;
                    throw;
                }
                MNPlatform.Inst.SystemFileHelper.DeleteFile(MISSPELLED_FILE_NAME);
            }
        }

        public void Save()
        {
            var xml = new PrinterXml();
            xml.Printers = Printers.ToList();
            // Replaces the file's whole content with the current list.
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
                xml.WriteTo(stream);
        }

        public void Add(PrinterSetting device)
        {
            // Names are unique regardless of case: adding "zebra" when "Zebra" exists throws.
            if (Exists(device.Name))
                throw new AlreadyExistsException();
            Printers.Add(device);
            Save();
        }

        public void Remove(string printerName)
        {
            // The name match ignores case; with no match, printer is null, nothing is removed, and
            // the file is still rewritten.
            var printer = Printers.FirstOrDefault(x => x.Name.ToLower() == printerName.ToLower());
            Printers.Remove(printer);
            Save();
        }

        public bool Exists(string name)
        {
            return Printers.Any(f => f.Name.ToLower() == name.ToLower());
        }

        public static IList<PrinterBase> GetAvailablePrinterHandlers()
        {
            if (_AvailablePrinterHandlers == null)
            {
                _AvailablePrinterHandlers = MNPlatform.Inst.GetAvailableZplPrinters();
            }
            return _AvailablePrinterHandlers;
        }

        public static PrinterBase GetPrinterHandlerFromType(PrinterSetting.PrinterType printerBaseType)
        {
            return GetAvailablePrinterHandlers().FirstOrDefault(x => x.Type == printerBaseType);
        }

        public static bool IsNetworkAvailable()
        {
            // Network printing counts as available only when the platform supplies a Tcp handler.
            return GetAvailablePrinterHandlers().FirstOrDefault(x => x.Type == PrinterSetting.PrinterType.Tcp) != null;
        }

        public static void Print(PrinterSetting setting, String zplString)
        {
            var handler = GetPrinterHandlerFromType(setting.Type);

            handler.Print(setting, zplString);
        }

        public void Print(string path, string printerName, int printQuantity)
        {
            string str = MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(path);
            // With the token, e.g. quantity 3 puts "3" into the template; without it only one copy
            // can be requested, so 0 or 1 passes and 2 or more throws.
            if (str.Contains(PRINT_QUANTITY))
            {
                str = str.Replace(PRINT_QUANTITY, printQuantity.ToString());
            }
            else if (printQuantity > 1)
            {
                throw new Exception(Strings.PRINT_TEMPLATE_NOT_SUPPORTED);
            }
            // Unlike Exists and Remove, this lookup matches the name with exact case.
            PrinterManager.Print(Printers.FirstOrDefault(f => f.Name == printerName), str);
        }

        public void PrepareToPrint(string rememberId, object owner, Action<string, int> printAction)
        {
            if (Printers == null || Printers.Count == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.Show(Strings.ERROR_TITLE, Strings.PRINT_NO_SAVED_PRINTER, null);
                return;
            }

            // When nothing is stored, the printer name defaults to null and the quantity to 1.
            string defaultPrinter = SessionManager.Instance.SettingsByLogin.LoadSetting(rememberId + PRINTER_NAME_ID, null);
            int defaultQuantity = SessionManager.Instance.SettingsByLogin.LoadSettingInt(rememberId + PRINT_QUANTITY_ID, 1);

            // rememberOption: if true => we can print again without required anything
            // Else => The user have to show the setting and save it to avoid popup.
            if (SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId))
            {
                // If user saved a setting and deleted the printer after (in that case we have to show the setting again to save a new setting)
                if (Printers.Any(x => x.Name == defaultPrinter))
                {
                    printAction(defaultPrinter, defaultQuantity);
                    return;
                }
                else
                {
                    // Clears the stored name and the remember flag so the dialog is shown.
                    // defaultPrinter still holds the old name, which matches no printer, so the
                    // dialog preselects the first one.
                    SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId + PRINTER_NAME_ID, null);
                    SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, false);
                }
            }
            // The chosen printer and quantity are saved on every confirm. The remember flag is
            // only set when the box is ticked and is never cleared here.
            ShowPrintQuantityView(Printers, defaultPrinter, defaultQuantity, (string printerName, int quantity, bool isChecked) =>
            {
                if (isChecked)
                    SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);

                SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId + PRINTER_NAME_ID, printerName);
                SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId + PRINT_QUANTITY_ID, quantity);
                printAction(printerName, quantity);
            }, owner);
        }

        static void ShowPrintQuantityView(List<PrinterSetting> printers, string defaultPrinter, int defaultQuantity, Action<string, int, bool> action, object owner)
        {
            List<string> printerNames = new List<string>();

            // Stays 0 when no name matches; if names repeat, the last match wins.
            int indexDefaultPrinter = 0;
            for (var i = 0; i < printers.Count; ++i)
            {
                printerNames.Add(printers[i].Name);
                if (printerNames.Last() == defaultPrinter)
                    indexDefaultPrinter = i;
            }

            var vm = MNPlatform.Inst.ViewFactory.CreatePrintQuantityView();
            var controller = new ControllerWithViewBase(vm);

            // The view's printer-picker callback opens a menu of the same names at the given
            // rectangle.
            vm.Init(printerNames, indexDefaultPrinter, defaultQuantity, (MNRect rect) =>
            {
                ShowPrinterContextMenu(rect, printerNames, vm, controller);
            });

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.PRINT_PRINTER_SETTINGS, controller,
                ModalDialogButtonListHelper.GetOKCancelButtons((MNRect rect) =>
                {
                    var quantity = Int32.Parse(vm.SelectedQuantity);
                    // A quantity of 0 passes the check below but prints nothing.
                    if (quantity <= 0)
                        return;
                    action(vm.SelectedPrinter, quantity, vm.DontShowAgain);
                },
                    (MNRect rect) =>
                    {
                        try
                        {
                            // Negative numbers are treated like unparsable or overflowing text:
                            // "-2", "abc" and "99999999999" all show the format error and return
                            // false.
                            if (Int32.Parse(vm.SelectedQuantity) < 0)
                                throw new FormatException();
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR, null);
                            return false;
                        }
                        return true;
                    }), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue);
        }

        static void ShowPrinterContextMenu(MNRect rect, List<string> printers, IPrintQuantityView view, object owner)
        {
            IList<MNMenuItem> items = new List<MNMenuItem>();
            // Each item's id is the printer's index as text, parsed back to select it, e.g. the
            // third printer has id "2".
            for (var i = 0; i < printers.Count; ++i)
                items.Add(new MNMenuItem(i.ToString(), printers[i]));

            MNPlatform.Inst.ModalMenuHandler.Show(items, (x) =>
            {
                view.SelectPrinter(Int32.Parse(x));
            }, owner, rect);
        }
    }
}
