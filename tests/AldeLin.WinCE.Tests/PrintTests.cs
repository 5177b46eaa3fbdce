/*
 * Drives the program's printer settings and print dialogs end to end, checking what a print
 * actually delivers. The network test listens on a loopback port for one connection and compares
 * the bytes received with the expected label. The Bluetooth test sets two environment variables
 * before any printer form opens, and the later offline test reads its output folder from one of
 * them. Both printer tests therefore rely on the order Main runs them in. The helpers nest the
 * forms: settings, then the printers' list, then one printer form. ClosePrinterForms unwinds the
 * list and settings in reverse, after each printer form has been saved and closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Printer;
using AldeLin.Settings;
using AldeLin.Settings.PrinterSettings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Printing: a network printer (a listener on a free 127.0.0.1 port) is added in the app settings' printer
        // forms; the customer card's "Print label" fills the configuration's ZPL template with C00020's values and
        // sends it to that printer with the copies asked for. Starts and ends on a card.
        static void ACardPrintsItsLabelToTheNetworkPrinter()
        {
            // Port 0 lets the system pick a free port; its number is read back from LocalEndpoint
            // when the printer form is filled.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new List<string>();
            // The accept runs on a background thread because the print later blocks the UI thread
            // until the printer has been written to.
            var accept = new Thread(() =>
            {
                try
                {
                    // Only one connection is accepted and read to its end, so the single print is
                    // the whole of `received`.
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                        lock (received) received.Add(reader.ReadToEnd());
                }
                catch (SocketException) { }
            }) { IsBackground = true };
            accept.Start();
            try
            {
                var printers = OpenPrinterForms();
                var printer = AddPrinter(printers);
                OnUi(() =>
                {
                    Field<UITextBox>(printer, "_PrinterNameTextBox").Text = "Label printer";
                    Field<UIComboBox>(printer, "_ConnectionType").SelectedIndex = 3;
                    Field<UITextBox>(printer, "_TcpTextBox").Text = "127.0.0.1";
                    Field<UITextBox>(printer, "_TcpPortTextBox").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                });
                MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
                // A save closes the printer form; Newest returning null marks the save as done.
                WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
                Check(OnUi(() => Find<Resco.Controls.AdvancedList.AdvancedList>(printers).DataRows.Count) == 1, "the printers' list shows the new printer");

                // A second printer is added, edited (a tap on its row) and deleted (its row's delete button, which asks).
                printer = AddPrinter(printers);
                OnUi(() =>
                {
                    Field<UITextBox>(printer, "_PrinterNameTextBox").Text = "Spare printer";
                    Field<UIComboBox>(printer, "_ConnectionType").SelectedIndex = 3;
                    Field<UITextBox>(printer, "_TcpTextBox").Text = "127.0.0.1";
                    Field<UITextBox>(printer, "_TcpPortTextBox").Text = "9100";
                });
                MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
                WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
                TapRow(printers, "SavedPrintersLineColId", "Spare printer");
                // Tapping a saved printer's row opens the same form again, filled with that
                // printer's values.
                printer = WaitFor(() => Newest<PrinterSettingForm>());
                Check(OnUi(() => Field<UITextBox>(printer, "_TcpPortTextBox").Text) == "9100", "the edit shows the printer's port");
                OnUi(() => Field<UITextBox>(printer, "_TcpPortTextBox").Text = "9102");
                MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
                WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
                // Reads the saved port straight from the printer manager rather than from the
                // form.
                Check(SessionManager.Instance.PrinterManager.Printers.Single(p => p.Name == "Spare printer").PortNumber == 9102, "the edited port is saved");
                // the row's delete icon, drawn over its button cell: a click at its middle, on the list
                var delete = new Thread(() => OnUi(() =>
                {
                    var list = Find<Resco.Controls.AdvancedList.AdvancedList>(printers);
                    // FindIndex finds the row by its name, because the rows' order is not fixed by
                    // this test.
                    int index = list.DataRows.Cast<Resco.Controls.AdvancedList.Row>().ToList().FindIndex(r => (string)r["SavedPrintersLineColId"] == "Spare printer");
                    TapCell(list, index, 1);
                }));
                delete.Start();
                Answer(AldeLin.Resources.Strings.Strings.DELETE_QUESTION, true);
                delete.Join();
                WaitFor(() => OnUi(() => Find<Resco.Controls.AdvancedList.AdvancedList>(printers).DataRows.Count) == 1 ? "deleted" : null);
                // Main deletes Printers.xml before the run, so this file holds only what these
                // forms saved.
                Check(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(AldeLin.WinCE.Program).Assembly.Location), "Printers.xml")).Contains("Label printer")
                    && !SessionManager.Instance.PrinterManager.Exists("Spare printer"), "the saved list holds the label printer only");
                ClosePrinterForms(printers);

                // From the card the scan left, back home and to C00020's card.
                while (View<CardForm>() != null || View<ListForm>() != null)
                {
                    Control page = (Control)View<CardForm>() ?? View<ListForm>();
                    Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(page), "_CloseButton")));
                    WaitFor(() => page.IsDisposed || !OnUi(() => page.Visible) ? "closed" : null);
                }
                TapRow(View<HomeForm>(), "TitleColId", "Customers");
                TapRow(WaitFor(() => View<ListForm>()), "FirstLineColId", "C00020 Trey Research");
                var card = WaitFor(() => View<CardForm>());
                Click(ToolbarButton(card, "Print label"));
                var quantity = WaitFor(() => Newest<PrintQuantityForm>());
                Check(OnUi(() => Field<UIButton>(quantity, "_PrinterButton").Text) == "Label printer", "the print dialog offers the printer");
                OnUi(() => Field<UITextBox>(quantity, "_QuantityTextBox").Text = "3");
                // The dialog's first menu command starts the print with the typed quantity.
                OnUi(() => quantity.FindForm().Menu.MenuItems[0].PerformClick());
                // The list is locked because the accept thread adds to it.
                WaitFor(() => { lock (received) return received.Count == 1 ? "printed" : null; });
                Console.WriteLine("  printed: " + received[0].Replace("\n", " "));
                // The expected text ends with the quantity "3" in ^PQ3, followed by one extra line
                // end after the template's own.
                Check(received[0] == "^XA\n^FO50,50^A0N,40,40^FDC00020^FS\n^FO50,100^A0N,30,30^FDTrey Research^FS\n^FO50,140^A0N,30,30^FDChicago^FS\n"
                    + "^FO50,180^BCN,80,Y,N,N^FDC00020^FS\n^PQ3\n^XZ\n" + Environment.NewLine, "the label holds C00020's values and three copies");
            }
            finally
            {
                listener.Stop();
            }
        }
    
        /// <summary>The app settings from the card's menu, and in them the printers' list.</summary>
        static PrinterListForm OpenPrinterForms()
        {
            var settings = OpenSettings();
            Click(OnUi(() => Field<UIButton>(settings, "_ConfigureZplButton")));
            return WaitFor(() => Newest<PrinterListForm>());
        }

        /// <summary>A tap on the item of the view's tab control that shows the text: its page shows.</summary>
        static void TapTab(Control view, string text)
        {
            OnUi(() =>
            {
                var tabs = Find<Resco.Controls.CommonControls.TabControl>(view);
                int index = tabs.TabPages.ToList().FindIndex(p => p.TabItem.Text == text);
                // ItemRect is non-public, so it is called through reflection. The tap goes to the
                // centre of that rectangle, and TapAt checks the point shows and hits the tab
                // control.
                var item = (System.Drawing.Rectangle)typeof(Resco.Controls.CommonControls.TabControl).GetMethod("ItemRect", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tabs, new object[] { index });
                TapAt(tabs, new System.Drawing.Point(item.X + item.Width / 2, item.Y + item.Height / 2), "the tab " + text);
            });
        }

        /// <summary>Add printer on the printers' list: the printer form.</summary>
        static PrinterSettingForm AddPrinter(PrinterListForm printers)
        {
            MenuClick(printers, AldeLin.Resources.Strings.Strings.PRINT_ADD_PRINTER);
            return WaitFor(() => Newest<PrinterSettingForm>());
        }

        /// <summary>Close on the printers' list, then the settings' last command (Cancel).</summary>
        static void ClosePrinterForms(PrinterListForm printers)
        {
            // The list form's last menu command closes it.
            OnUi(() => printers.FindForm().Menu.MenuItems[printers.FindForm().Menu.MenuItems.Count - 1].PerformClick());
            WaitFor(() => Newest<PrinterListForm>() == null ? "closed" : null);
            var settings = Newest<SettingForm>();
            // The settings form's last command, as the summary says, closes it without saving.
            OnUi(() => settings.FindForm().Menu.MenuItems[settings.FindForm().Menu.MenuItems.Count - 1].PerformClick());
            WaitFor(() => Newest<SettingForm>() == null ? "closed" : null);
        }

        // A Bluetooth printer: the Zebra SDK's stand-in lists the one ALDELIN_BT_PRINTERS names and writes what it
        // receives to a file in ALDELIN_PRINTER_DIR. Search in the printer form finds it; chosen in the print dialog,
        // it gets C00020's label. Starts and ends on the customer's card.
        static void ALabelPrintsOnABluetoothPrinterFoundInThePrinterForm()
        {
            // A fresh folder per run keeps output from another run out of this test's checks.
            string dir = Path.Combine(Path.GetTempPath(), "aldelin-wince-printer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("ALDELIN_PRINTER_DIR", dir);
            Environment.SetEnvironmentVariable("ALDELIN_BT_PRINTERS", "AC3FA4102030=Zebra ZQ520");

            var printers = OpenPrinterForms();
            var printer = AddPrinter(printers);
            OnUi(() =>
            {
                Field<UITextBox>(printer, "_PrinterNameTextBox").Text = "Belt printer";
                Field<UIComboBox>(printer, "_ConnectionType").SelectedIndex = 2;
            });
            Click(OnUi(() => Field<UIButton>(printer, "_BluetoothDiscover")));
            // DiscoveredPrinters stays null until the search has finished.
            WaitFor(() => OnUi(() => printer.DiscoveredPrinters) != null ? "found" : null);
            // Selecting a found printer is what fills the address box checked next.
            OnUi(() => Field<UIListView>(printer, "_ListboxBluetooth").SelectedItem = printer.DiscoveredPrinters[0]);
            Check(OnUi(() => Field<UITextBox>(printer, "_BluetoothTextBox").Text) == "AC3FA4102030", "the found printer's address is taken");
            MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
            WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
            ClosePrinterForms(printers);

            // The card is the one the network test left open.
            Click(ToolbarButton(View<CardForm>(), "Print label"));
            var quantity = WaitFor(() => Newest<PrintQuantityForm>());
            // The dialog may offer the network printer first, so the Bluetooth printer is chosen
            // explicitly.
            ChoosePrinter(quantity, "Belt printer");
            OnUi(() => Field<UITextBox>(quantity, "_QuantityTextBox").Text = "1");
            OnUi(() => quantity.FindForm().Menu.MenuItems[0].PerformClick());
            string output = Path.Combine(dir, "AC3FA4102030.prn");
            // The file may still be growing; waiting for the closing ^XZ means the whole label has
            // been written before it is read.
            WaitFor(() => File.Exists(output) && File.ReadAllText(output).Contains("^XZ") ? "printed" : null);
            Console.WriteLine("  printed: " + File.ReadAllText(output).Replace("\n", " "));
            Check(File.ReadAllText(output).Contains("^FDC00020^FS\n^FO50,100^A0N,30,30^FDTrey Research^FS\n^FO50,140^A0N,30,30^FDChicago^FS")
                && File.ReadAllText(output).Contains("^PQ1"), "the Bluetooth printer's file holds C00020's label");
        }

        /// <summary>The print dialog's printer button: the printer chosen from its menu.</summary>
        static void ChoosePrinter(PrintQuantityForm quantity, string name)
        {
            Click(OnUi(() => Field<UIButton>(quantity, "_PrinterButton")));
            // The printer button opens a ModalMenu form listing the printers by title.
            var menu = WaitFor(() => Application.OpenForms.OfType<AldeLin.Utils.ModalMenu.ModalMenu>().FirstOrDefault());
            OnUi(() =>
            {
                var list = Find<Resco.Controls.AdvancedList.AdvancedList>(menu);
                // First throws when no printer has that title, which fails the test.
                list.DataRows.Cast<Resco.Controls.AdvancedList.Row>().First(r => ((MNMenuItem)r.Tag).Title == name).Selected = true;
                menu.PressMenuItem();
            });
            // The choice has taken effect once the button shows the chosen printer's name.
            WaitFor(() => OnUi(() => Field<UIButton>(quantity, "_PrinterButton").Text) == name ? "chosen" : null);
        }

        // Offline printing: the offline item card's "Print item sheet" fills the configuration's HTML template with the
        // item's values and hands the file to the system to open; "Print item label" sends the item's ZPL label to the
        // printer chosen in the print dialog (the Bluetooth printer of the test before, its file). Starts on a card,
        // goes offline and online again and ends on the Customers list.
        static void AnOfflineItemPrintsItsSheetAndItsLabel()
        {
            GoingOfflineShowsTheOfflineItems();
            var card = OpenItemCard("1896-S Athens Desk");
            // The answer to TapAndAnswer holds the texts of the boxes the tap raised; the check at
            // 220 expects each one to report that no application opens the sheet.
            var asked = TapAndAnswer(ToolbarButton(card, "Print item sheet"));
            Console.WriteLine("  asked: " + string.Join(" / ", asked));
            // A temp file path for any name gives the folder where the sheet is written; only its
            // directory is used.
            var temp = Path.GetDirectoryName(MNPlatform.Inst.SystemFileHelper.GetFullPath(SessionManager.Instance.FileHelper.GetTempFilePathWithFileName("x")));
            // Takes the newest OfflinePrinting.html under that folder, in any subfolder, so an
            // older sheet is not compared.
            var sheet = WaitFor(() => Directory.GetFiles(temp, "OfflinePrinting.html", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTimeUtc).LastOrDefault());
            Console.WriteLine("  sheet: " + File.ReadAllText(sheet).Replace("\n", " "));
            Check(asked.All(a => a == "No application was found to open it.") && File.ReadAllText(sheet) == "<html>\n<body>\n<h1>Description: Athens Desk</h1>\n"
                + "<p>No.: 1896-S</p>\n<p>Unit Price: 1,000.80</p>\n<p>Inventory: 12</p>\n</body>\n</html>\n", "the sheet holds the item's values and is handed to the system to open");

            // Reuses the output folder set by the Bluetooth test, so that test must have run
            // first.
            string output = Path.Combine(Environment.GetEnvironmentVariable("ALDELIN_PRINTER_DIR"), "AC3FA4102030.prn");
            // Removes the previous label so the wait below matches only this print; a missing file
            // is no error for File.Delete.
            File.Delete(output);
            Click(ToolbarButton(card, "Print item label"));
            var quantity = WaitFor(() => Newest<PrintQuantityForm>());
            // Chooses the printer only when the dialog does not already offer it.
            if (OnUi(() => Field<UIButton>(quantity, "_PrinterButton").Text) != "Belt printer")
                ChoosePrinter(quantity, "Belt printer");
            OnUi(() => Field<UITextBox>(quantity, "_QuantityTextBox").Text = "2");
            OnUi(() => quantity.FindForm().Menu.MenuItems[0].PerformClick());
            WaitFor(() => File.Exists(output) && File.ReadAllText(output).Contains("^XZ") ? "printed" : null);
            Console.WriteLine("  printed: " + File.ReadAllText(output).Replace("\n", " "));
            Check(File.ReadAllText(output).Contains("^FD1896-S^FS\n^FO50,100^A0N,30,30^FDAthens Desk^FS\n^FO50,140^A0N,30,30^FD1,000.80^FS")
                && File.ReadAllText(output).Contains("^PQ2"), "the printer's file holds the item's label, two copies");

            ChooseFromMenu(View<CardForm>(), "MENU_GO_ONLINE");
            Answer("refresh the offline data", false);
            // The wait allows up to 60 seconds while going online. It ends only when the home view
            // shows and no card or list is visible.
            var home = WaitFor(() => View<HomeForm>() != null && View<CardForm>() == null && View<ListForm>() == null ? View<HomeForm>() : null, 60);
            // The Customers row showing again on the home list marks the program as back online.
            WaitFor(() => Rows(home, "TitleColId").Contains("Customers") ? "online" : null, 60);
            TapRow(home, "TitleColId", "Customers");
            WaitFor(() => View<ListForm>());
        }
    }
}
