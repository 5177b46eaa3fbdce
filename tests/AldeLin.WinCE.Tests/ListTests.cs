using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Controls;
using AldeLin.List;
using AldeLin.List.Filter;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // (e) On the Customers list, Filter opens the filter dialog; the start of a city typed in it and applied
        // narrows the rows to that city's customer (the stand-in applies the ReadMultiple filter).
        static void FilterNarrowsTheCustomers()
        {
            var list = WaitFor(() => View<ListForm>());
            ClickToolbar(list, "FILTER");
            SetFilter("City", "chi");
            var rows = RowsWhen(list, r => r.Count < 5);
            Console.WriteLine("  filtered rows: " + string.Join(" / ", rows));
            Check(rows.SequenceEqual(new[] { "C00020 Trey Research | Chicago" }), "the list shows the customer in Chicago");

            // The City row switched off again: the list shows all customers again.
            ClickToolbar(list, "FILTER");
            SetFilter("City", null);
            Check(RowsWhen(list, r => r.Count == 5) != null, "the cleared filter shows the five customers");
        }

        // (f) Sorting on the Customers list: the Name key, descending, applied: the stand-in keeps the choice for the
        // user and returns the rows in that order.
        static void SortingByNameDescending(ErpStandIn erp)
        {
            var list = WaitFor(() => View<ListForm>());
            ClickToolbar(list, "SORTING");
            var sort = WaitFor(() => View<AldeLin.Sort.SortForm>());
            TapRow(sort, "FirstLineColId", "Name");
            Click(OnUi(() => Field<UIRadioButton>(sort, "_RadioDesc")));
            MenuCommand(sort, "Apply");
            var rows = RowsWhen(list, r => r.Count == 5 && r[0].StartsWith("C00020"));
            Console.WriteLine("  sorted rows: " + string.Join(" / ", rows));
            Check(rows.Select(r => r.Substring(0, 6)).SequenceEqual(new[] { "C00020", "C00030", "C00050", "C00040", "C00010" }),
                "the rows are in descending order of name");
            var users = System.IO.File.ReadAllText(System.IO.Path.Combine(erp.Data, "users.xml"));
            Check(users.Contains("<KeySelection PageNo=\"22\" KeyNo=\"2\" Ascending=\"false\" />"), "the stand-in keeps the user's key: " + users);

            // Back to the number key, ascending, for the tests after this one.
            ClickToolbar(list, "SORTING");
            sort = WaitFor(() => View<AldeLin.Sort.SortForm>());
            TapRow(sort, "FirstLineColId", "No.");
            Click(OnUi(() => Field<UIRadioButton>(sort, "_RadioAsc")));
            MenuCommand(sort, "Apply");
            RowsWhen(list, r => r.Count == 5 && r[0].StartsWith("C00010"));
        }

        // (h) A filter saved under a name in the filter dialog is offered by the Filter button afterwards, and choosing
        // it filters the list again.
        static void SavedFilterIsOfferedAndApplied()
        {
            var list = WaitFor(() => View<ListForm>());
            ClickToolbar(list, "FILTER");
            var filter = WaitFor(() => View<FilterForm>());
            OnUi(() =>
            {
                var item = Field<List<FilterItemControl>>(filter, "_Items").First(i => Field<UILabel>(i, "_Text").Text == "City");
                Field<UICheckBox>(item, "_EnabledChk").Checked = true;
                Field<UITextBox>(item, "_Value").Text = "chi";
            });
            MenuCommand(filter, "Save");
            var save = WaitFor(() => View<FilterSaveForm>());
            OnUi(() => save.Name = "Chicago");
            MenuCommand(save, "OK");
            WaitFor(() => View<FilterSaveForm>() == null ? "closed" : null);
            MenuCommand(filter, "Apply");
            Check(RowsWhen(list, r => r.Count == 1).Single().StartsWith("C00020"), "the filter applies");

            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            SetFilter("City", null);
            RowsWhen(list, r => r.Count == 5);

            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Chicago");
            var rows = RowsWhen(list, r => r.Count == 1);
            Check(rows.Single().StartsWith("C00020"), "the saved filter shows Chicago's customer: " + string.Join(" / ", rows));

            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            SetFilter("City", null);
            RowsWhen(list, r => r.Count == 5);
        }

        /// <summary>A tap on the entry of the open menu.</summary>
        static void ChooseMenuItem(string text)
        {
            var menu = WaitFor(() => Application.OpenForms.OfType<AldeLin.Utils.ModalMenu.ModalMenu>().FirstOrDefault());
            OnUi(() =>
            {
                // The menu's button cell is bound by its column index, not by name.
                var list = Find<AdvancedList>(menu);
                int index = list.DataRows.Cast<Row>().ToList().FindIndex(r => (string)r["menuItem"] == text);
                Check(index >= 0, "the menu offers " + text);
                var bounds = list.GetCellBounds(index, 0);
                var args = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
                Invoke(list, "OnMouseDown", args);
                Invoke(list, "OnMouseUp", args);
            });
        }

        // (g) The login downloaded the offline Items (four, in chunks of three): a first read of three, then one from
        // the bookmark of the last record it got, which returns the fourth and ends the download.
        static void OfflineItemsComeInChunksFromTheBookmark(ErpStandIn erp)
        {
            List<string> reads;
            lock (erp.Log)
                reads = erp.Log.Where(l => l.Contains("/Page/ItemList ReadMultiple")).ToList();
            Console.WriteLine("  item reads: " + string.Join(" / ", reads));
            Check(reads.Count == 2 && !reads[0].Contains(" @") && reads[1].Contains(" @"), "a first chunk, then one read from the bookmark");
        }

        /// <summary>In the open filter dialog, switches the field's filter on with the value (off for none) and applies it.</summary>
        static void SetFilter(string caption, string value)
        {
            var filter = WaitFor(() => View<FilterForm>());
            OnUi(() =>
            {
                var item = Field<List<FilterItemControl>>(filter, "_Items").First(i => Field<UILabel>(i, "_Text").Text == caption);
                Field<UICheckBox>(item, "_EnabledChk").Checked = value != null;
                if (value != null)
                    Field<UITextBox>(item, "_Value").Text = value;
            });
            MenuCommand(filter, "Apply");
        }

        /// <summary>The command of the menu of the form that shows the view.</summary>
        static void MenuCommand(Control view, string text)
        {
            OnUi(() => view.FindForm().Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == text).PerformClick());
        }

        /// <summary>The list's rows (first | second line) once they pass the check.</summary>
        static List<string> RowsWhen(Control view, Func<List<string>, bool> check)
        {
            return WaitFor(() =>
            {
                var rows = Find<AdvancedList>(view).DataRows.Cast<Row>().Select(r => r["FirstLineColId"] + " | " + r["SecondLineColId"]).ToList();
                return check(rows) ? rows : null;
            });
        }
    }
}
