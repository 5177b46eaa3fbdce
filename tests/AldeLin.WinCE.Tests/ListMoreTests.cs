using System.Linq;
using AldeLin.List;
using AldeLin.List.Filter;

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
    }
}
