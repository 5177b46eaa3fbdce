using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Controls;
using Resco.UIElements;
using Resco.Controls.AdvancedList;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The server's filters, downloaded at login (DownloadServerFilters), are offered by the Filter button of
        // their list (Item Scan) under their name marked as the server's, and choosing one filters the list.
        static void AServerFilterIsOfferedAndApplied(ErpStandIn erp)
        {
            bool downloaded;
            lock (erp.Log)
                downloaded = erp.Log.Any(l => l.Contains("DownloadServerFilters"));
            Check(downloaded, "the login downloaded the server filters");

            TapRow(BackToTheOnlineHome(), "TitleColId", "Item Scan");
            var list = WaitFor(() => View<ListForm>());
            RowsWhen(list, r => r.Count == 4);
            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Athens" + SavedFiltersManager.SERVER_FILTER_UNIQUE_STRING);
            var rows = RowsWhen(list, r => r.Count == 2);
            Check(rows.All(r => r.StartsWith("1896-S Athens Desk") || r.StartsWith("1906-S Athens Mobile Pedestal")), "the server filter shows the Athens items: " + string.Join(" / ", rows));
        }

        // A customer's card reaches the child list through its relation: the Customers of Salesperson flow
        // field drills down to the customers whose salesperson in the stand-in is the card's (PS, whom the card
        // tests left with Relecloud alone).
        static void AFlowFieldDrillsDownToTheChildList(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customers");
            TapRow(WaitFor(() => View<ListForm>()), "FirstLineColId", "C00050 Relecloud");
            Showing<CardForm>("Customers of Salesperson | 2", "FirstLineColId", "SecondLineColId");
            TapCard("Customers of Salesperson", "buttonCell0");
            var expected = new[] { "C00010", "C00020", "C00030", "C00040", "C00050" }.Where(no => ServerValue(erp, no, "Salesperson_Code") == "PS").ToList();
            // the lists the open forms show: the customers' list and, above it, the child list
            var rows = WaitFor(() => OnUi(() => Application.OpenForms.Cast<Form>().Select(f => Find<ListForm>(f)).Where(v => v != null && v.Visible)
                .Select(v => Find<AdvancedList>(v).DataRows.Cast<Row>().Select(r => ((string)r["FirstLineColId"]).Substring(0, 6)).ToList())
                .Skip(1).FirstOrDefault()));
            Check(rows.SequenceEqual(expected), "the child list shows the salesperson's customers " + string.Join(", ", expected) + ": " + string.Join(" / ", rows));
        }

        // The Customer visits card tracks read state: a row opened is read (its card offers Mark as unread), and
        // the list's Unread shows only the rows not read yet.
        static void AnOpenedRowIsReadAndUnreadLeavesItOut(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customer visits");
            var list = WaitFor(() => View<ListForm>());
            RowsWhen(list, r => r.Count == 5);
            TapRow(list, "FirstLineColId", "C00020 Trey Research");
            var card = WaitFor(() => View<CardForm>());
            WaitFor(() => ToolbarButton(card, "Mark as unread"));
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(card), "_CloseButton")));
            WaitFor(() => card.Visible && !card.IsDisposed ? null : "closed");

            ClickToolbar(list, "UNREAD_FILTER");
            var rows = RowsWhen(list, r => r.Count == 4);
            Check(!rows.Any(r => r.StartsWith("C00020")), "Unread leaves the read customer out: " + string.Join(" / ", rows));
            ClickToolbar(list, "UNREAD_FILTER");
            RowsWhen(list, r => r.Count == 5);
        }

        // The list's quick action (Raise credit limit) runs on the rows chosen in multiple selection: the toolbar
        // offers it, asks, and the stand-in raises the customer's credit limit.
        static void AQuickActionRunsOnTheSelectedRows(ErpStandIn erp)
        {
            var list = WaitFor(() => View<ListForm>());
            decimal raised = decimal.Parse((string)ErpRecord(erp, "Customer", "C00040").Element("Credit_Limit_LCY"), CultureInfo.InvariantCulture) + 1000;
            ClickToolbar(list, "MULTI_SELECT");
            WaitFor(() => ToolbarButton(list, "Select all"));
            TapRow(list, "FirstLineColId", "C00040 Alpine Ski House");
            var action = WaitFor(() => ToolbarButton(list, "Raise credit limit"));
            var asked = TapAndAnswer(action);
            Check(asked.SequenceEqual(new[] { "Do you want to run Raise credit limit?" }), "the quick action is confirmed first: " + string.Join(" / ", asked));
            WaitFor(() => (string)ErpRecord(erp, "Customer", "C00040").Element("Credit_Limit_LCY") == raised.ToString(CultureInfo.InvariantCulture) ? "raised" : null);
            var rows = RowsWhen(list, r => r.Any(row => row.StartsWith("C00040 Alpine Ski House | Denver " + raised.ToString("N2", CultureInfo.GetCultureInfo("en-US")) + " (")));
            Console.WriteLine("  rows: " + string.Join(" / ", rows));
        }

        // A card's address opens as the code does: its map button hands the address to the browser, as a map
        // search. (The browser is a script here, put first on the program's PATH under the browser's name: it
        // writes down the address it was given.)
        static void TheCardsAddressOpensInTheBrowser(ErpStandIn erp)
        {
            string bin = Path.Combine(Path.GetTempPath(), "aldelin-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opened = Path.Combine(bin, "opened.txt");
            string browser = Path.Combine(bin, "iexplore.exe");
            File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                TapRow(BackToTheOnlineHome(), "TitleColId", "Customer visits");
                TapRow(WaitFor(() => View<ListForm>()), "FirstLineColId", "C00010 Adatum Corporation");
                Showing<CardForm>("City | Atlanta", "FirstLineColId", "SecondLineColId");
                TapCard("City", "buttonCell0");
                string url = WaitFor(() => File.Exists(opened) ? File.ReadAllText(opened).Trim() : null);
                Console.WriteLine("  opened: " + url);
                Check(url == "http://maps.google.com/maps?q=%20Atlanta%20", "the browser is given the map search of the card's address: " + url);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }
    }
}
