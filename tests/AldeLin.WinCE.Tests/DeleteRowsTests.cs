/*
 * Drives the list form through the Program class's UI helpers. It creates two customers through
 * erp's customer card Create call, opens Customers, switches on multiple selection, taps rows and
 * waits for the header count after each tap, then deletes and checks both the list and erp's
 * Customer table.
 */
using System.Linq;
using System.Xml.Linq;
using AldeLin.Controls;
using AldeLin.List;
using AldeLin.Resources.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Delete on selected rows: two customers another client created are selected in the Customers list's
        // multiple selection (a row's second tap takes it off again), and Delete, answered yes, deletes them at once
        // from the stand-in and the list.
        static void DeleteOnSelectedRowsDeletesThem(ErpStandIn erp)
        {
            XNamespace ns = "urn:microsoft-dynamics-schemas/page/customercard";
            foreach (var customer in new[] { "C00061|Northwind Traders", "C00062|Wide World Importers" })
                CustomerCardCall(erp, "Create", new XElement(ns + "Create", new XElement(ns + "CustomerCard",
                    new XElement(ns + "No", customer.Split('|')[0]), new XElement(ns + "Name", customer.Split('|')[1]))));
            TapRow(BackToTheOnlineHome(), "TitleColId", "Customers");
            var list = WaitFor(() => View<ListForm>());
            // Seven rows, counting the two new customers; five should remain after the delete.
            RowsWhen(list, r => r.Count == 7);

            Click(ToolbarButton(list, Strings.MULTI_SELECT_ON_OFF));
            // Each entry is a row's first line and the selected count expected after tapping it:
            // C00050 goes to 2 and back to 1, so the last tap leaves the two new customers
            // selected at 2.
            foreach (var tap in new[] { "C00061 Northwind Traders|1", "C00050 Relecloud|2", "C00050 Relecloud|1", "C00062 Wide World Importers|2" })
            {
                var title = string.Format(Strings.MULTI_SELECTED_TITLE, tap.Split('|')[1], 7);
                // Before the first tap the header must show 0 of 7, so multiple selection is on
                // before any row is tapped.
                if (tap.StartsWith("C00061"))
                    WaitFor(() => OnUi(() => Find<HeaderControl>(list).Title) == string.Format(Strings.MULTI_SELECTED_TITLE, 0, 7) ? "on" : null);
                TapRow(list, "FirstLineColId", tap.Split('|')[0]);
                // WaitFor polls until the lambda returns non-null, here the title once the header
                // matches.
                WaitFor(() => OnUi(() => Find<HeaderControl>(list).Title) == title ? title : null);
            }
            // Each row joins its first line and checked columns, so rows ending in "True" are the
            // checked ones.
            var marked = Rows(list, "FirstLineColId", "CheckedColId").Where(r => r.EndsWith("True")).ToList();
            Check(marked.SequenceEqual(new[] { "C00061 Northwind Traders | True", "C00062 Wide World Importers | True" }), "the selected rows are checked: " + string.Join(" / ", marked));

            // TapAndAnswer returns the questions asked; exactly one, the delete question, is
            // expected.
            var asked = TapAndAnswer(ToolbarButton(list, Strings.MENU_DELETE_CARD));
            System.Console.WriteLine("  asked: " + string.Join(" / ", asked));
            Check(asked.SequenceEqual(new[] { Strings.DELETE_QUESTION }), "Delete asks first: " + string.Join(" / ", asked));
            var rows = RowsWhen(list, r => r.Count == 5);
            Check(!rows.Any(r => r.Contains("Northwind") || r.Contains("Wide World")) && rows.Any(r => r.StartsWith("C00050 Relecloud")), "the list shows the customers left: " + string.Join(" / ", rows));
            var customers = erp.Table("Customer");
            // The checks search erp's Customer table text for the No elements of each customer.
            Check(!customers.Contains("<No>C00061</No>") && !customers.Contains("<No>C00062</No>") && customers.Contains("<No>C00050</No>"), "the stand-in deleted the two selected customers");
        }
    }
}
