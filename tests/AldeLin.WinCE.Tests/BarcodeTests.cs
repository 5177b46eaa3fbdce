using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Utils;
using AldeLin.Utils.CustomMessageBox;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        /// <summary>
        /// The device's scanner as the user sets it up: the program's configuration names the scanner SDK
        /// (AldeLin.WinCE.exe.config, appSettings BarcodeSDKType; here the datalogic one), and the scanner stand-in
        /// reads the lines added to the file that ALDELIN_SCAN_FILE names. Both are read before the program starts.
        /// </summary>
        static readonly string _ScanFile = SetUpScanner();

        static string SetUpScanner()
        {
            AppSettings.Settings = new NameValueCollection { { "BarcodeSDKType", "DATALOGIC" } };
            string file = Path.Combine(Path.GetTempPath(), "aldelin-wince-scans-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, "");
            Environment.SetEnvironmentVariable("ALDELIN_SCAN_FILE", file);
            return file;
        }

        static void Scan(string code)
        {
            File.AppendAllText(_ScanFile, code + "\n");
        }

        // Item Scan on the home menu: an unknown code on the list shows the code's message; a scanned item
        // reference finds its item and opens the card; a scan on the card fills its GTIN and saves it to the server.
        static void ScanOnTheListOpensTheItemAndOnTheCardFillsItsGtin(string erpData)
        {
            TapRow(View<HomeForm>(), "TitleColId", "Item Scan");
            // the list and card open above those the list test left open
            var items = Showing<ListForm>("1900-S Paris Guest Chair, black", "FirstLineColId");
            Console.WriteLine("  item rows: " + string.Join(" / ", items));

            // an unknown code: no item reference names it, and the list says so
            Scan("9999999999999");
            var box = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            string message = BoxText(box);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().First()));
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Any() ? null : "answered", boxAwaited: true);
            Check(message == AldeLin.Resources.Strings.Strings.ERROR_RELATED_BARCODE_NOT_FOUND, "the unknown code's message shows: " + message);

            Scan("4006381333931");
            var fields = Showing<CardForm>("No. | 1900-S", "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  card rows: " + string.Join(" / ", fields));

            Scan("4000000000006");
            WaitFor(() => Gtin(erpData, "1900-S") == "4000000000006" ? "saved" : null);
            Showing<CardForm>("GTIN | 4000000000006", "FirstLineColId", "SecondLineColId");
        }

        /// <summary>The view of the given type shown last, or null.</summary>
        static T Newest<T>() where T : Control
        {
            return OnUi(() => Application.OpenForms.Cast<Form>().Select(f => Find<T>(f)).LastOrDefault(v => v != null && v.Visible));
        }

        /// <summary>The rows of the newest view of the type once they show the row.</summary>
        static List<string> Showing<T>(string row, params string[] columns) where T : Control
        {
            List<string> shown = null;
            WaitFor(() => OnUi(() =>
            {
                var view = Newest<T>();
                var rows = view == null ? null : Find<AdvancedList>(view).DataRows.Cast<Row>().Select(r => string.Join(" | ", columns.Select(c => r[c]))).ToList();
                return rows != null && rows.Contains(row) ? rows : null;
            }), rows => shown = rows, false);
            return shown;
        }

        static string Gtin(string erpData, string item)
        {
            return (string)XDocument.Load(Path.Combine(Path.Combine(erpData, "tables"), "Item.xml")).Root.Elements("Record").Single(r => (string)r.Element("No") == item).Element("GTIN");
        }
    }
}
