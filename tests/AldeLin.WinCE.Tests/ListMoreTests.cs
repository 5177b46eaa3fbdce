using System.Linq;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.List.Filter;
using Resco.Controls.AdvancedList;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // (s) The server's filters, downloaded at login (DownloadServerFilters), are offered by the Filter button of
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

        // (t) A customer's card reaches the child list through its relation: the Customers of Salesperson flow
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
    }
}
