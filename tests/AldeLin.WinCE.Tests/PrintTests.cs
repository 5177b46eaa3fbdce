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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new List<string>();
            var accept = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                        lock (received) received.Add(reader.ReadToEnd());
                }
                catch (SocketException) { }
            }) { IsBackground = true };
            accept.Start();
            try
            {
                ChooseFromMenu(View<CardForm>(), "SETTINGS");
                var settings = WaitFor(() => Newest<SettingForm>());
                Click(OnUi(() => Field<UIButton>(settings, "_ConfigureZplButton")));
                var printers = WaitFor(() => Newest<PrinterListForm>());
                MenuClick(printers, AldeLin.Resources.Strings.Strings.PRINT_ADD_PRINTER);
                var printer = WaitFor(() => Newest<PrinterSettingForm>());
                OnUi(() =>
                {
                    Field<UITextBox>(printer, "_PrinterNameTextBox").Text = "Label printer";
                    Field<UIComboBox>(printer, "_ConnectionType").SelectedIndex = 3;
                    Field<UITextBox>(printer, "_TcpTextBox").Text = "127.0.0.1";
                    Field<UITextBox>(printer, "_TcpPortTextBox").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                });
                MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
                WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
                Check(OnUi(() => Find<Resco.Controls.AdvancedList.AdvancedList>(printers).DataRows.Count) == 1, "the printers' list shows the new printer");

                // A second printer is added, edited (a tap on its row) and deleted (its row's delete button, which asks).
                MenuClick(printers, AldeLin.Resources.Strings.Strings.PRINT_ADD_PRINTER);
                printer = WaitFor(() => Newest<PrinterSettingForm>());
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
                printer = WaitFor(() => Newest<PrinterSettingForm>());
                Check(OnUi(() => Field<UITextBox>(printer, "_TcpPortTextBox").Text) == "9100", "the edit shows the printer's port");
                OnUi(() => Field<UITextBox>(printer, "_TcpPortTextBox").Text = "9102");
                MenuClick(printer, AldeLin.Resources.Strings.Strings.MENU_SAVE);
                WaitFor(() => Newest<PrinterSettingForm>() == null ? "closed" : null);
                Check(SessionManager.Instance.PrinterManager.Printers.Single(p => p.Name == "Spare printer").PortNumber == 9102, "the edited port is saved");
                var delete = new Thread(() => OnUi(() =>
                {
                    var list = Find<Resco.Controls.AdvancedList.AdvancedList>(printers);
                    int index = list.DataRows.Cast<Resco.Controls.AdvancedList.Row>().ToList().FindIndex(r => (string)r["SavedPrintersLineColId"] == "Spare printer");
                    var bounds = list.GetCellBounds(index, 1);
                    var args = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                    Invoke(list, "OnMouseDown", args);
                    Invoke(list, "OnMouseUp", args);
                }));
                delete.Start();
                Answer(AldeLin.Resources.Strings.Strings.DELETE_QUESTION, true);
                delete.Join();
                WaitFor(() => OnUi(() => Find<Resco.Controls.AdvancedList.AdvancedList>(printers).DataRows.Count) == 1 ? "deleted" : null);
                Check(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(AldeLin.WinCE.Program).Assembly.Location), "Printers.xml")).Contains("Label printer")
                    && !SessionManager.Instance.PrinterManager.Exists("Spare printer"), "the saved list holds the label printer only");
                OnUi(() => printers.FindForm().Menu.MenuItems[printers.FindForm().Menu.MenuItems.Count - 1].PerformClick());
                WaitFor(() => Newest<PrinterListForm>() == null ? "closed" : null);
                OnUi(() => settings.FindForm().Menu.MenuItems[settings.FindForm().Menu.MenuItems.Count - 1].PerformClick());
                WaitFor(() => Newest<SettingForm>() == null ? "closed" : null);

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
                OnUi(() => quantity.FindForm().Menu.MenuItems[0].PerformClick());
                WaitFor(() => { lock (received) return received.Count == 1 ? "printed" : null; });
                Console.WriteLine("  printed: " + received[0].Replace("\n", " "));
                Check(received[0] == "^XA\n^FO50,50^A0N,40,40^FDC00020^FS\n^FO50,100^A0N,30,30^FDTrey Research^FS\n^FO50,140^A0N,30,30^FDChicago^FS\n"
                    + "^FO50,180^BCN,80,Y,N,N^FDC00020^FS\n^PQ3\n^XZ\n" + Environment.NewLine, "the label holds C00020's values and three copies");
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
