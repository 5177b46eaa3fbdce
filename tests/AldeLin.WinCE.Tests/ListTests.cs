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
        // On the Customers list, Filter opens the filter dialog; the start of a city typed in it and applied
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

        // Sorting on the Customers list: the Name key, descending, applied: the stand-in keeps the choice for the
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

        // A filter saved under a name in the filter dialog is offered by the Filter button afterwards, and choosing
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

        // The search type chosen for a row (any match) filters by it, and the dialog offers it again for that
        // row once the filter is gone (the last used filter options).
        static void TheLastUsedSearchTypeIsOfferedAgain(ErpStandIn erp)
        {
            var list = WaitFor(() => View<ListForm>());
            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            var filter = WaitFor(() => View<FilterForm>());
            Func<UIButton> searchType = () => Field<UIButton>(Field<List<FilterItemControl>>(filter, "_Items").First(i => Field<UILabel>(i, "_Text").Text == "City"), "_SearchTypeBtn");
            Click(OnUi(searchType));
            ChooseMenuItem("*a*");
            SetFilter("City", "hic");
            Check(RowsWhen(list, r => r.Count == 1).Single().StartsWith("C00020"), "any match finds Chicago");
            lock (erp.Log)
                Check(erp.Log.Any(l => l.Contains("CustomerList ReadMultiple City=@*hic*")), "the stand-in is asked for any match");

            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            SetFilter("City", null);
            RowsWhen(list, r => r.Count == 5);
            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            filter = WaitFor(() => View<FilterForm>());
            Check(OnUi(() => searchType().Text) == "*a*", "the row offers any match again");
            MenuCommand(filter, "Cancel");
        }

        // Another user changes a customer's city on the server: Refresh shows the new city.
        static void RefreshShowsAnotherUsersChange(ErpStandIn erp)
        {
            var list = WaitFor(() => View<ListForm>());
            SetCityOnTheServer(erp, "C00030", "Miami Beach");
            ClickToolbar(list, "REFRESH");
            Check(RowsWhen(list, r => r.Contains("C00030 School of Fine Art | Miami Beach")) != null, "the refreshed list shows the new city");
            SetCityOnTheServer(erp, "C00030", "Miami");
            ClickToolbar(list, "REFRESH");
            RowsWhen(list, r => r.Contains("C00030 School of Fine Art | Miami"));
        }

        /// <summary>Another client's SOAP calls to the stand-in: the customer card read by its number, then updated.</summary>
        static void SetCityOnTheServer(ErpStandIn erp, string no, string city)
        {
            System.Xml.Linq.XNamespace ns = "urn:microsoft-dynamics-schemas/page/customercard";
            var read = CustomerCardCall(erp, "ReadMultiple", new System.Xml.Linq.XElement(ns + "ReadMultiple",
                new System.Xml.Linq.XElement(ns + "filter", new System.Xml.Linq.XElement(ns + "Field", "No"), new System.Xml.Linq.XElement(ns + "Criteria", no))));
            string key = read.Descendants(ns + "Key").First().Value;
            CustomerCardCall(erp, "Update", new System.Xml.Linq.XElement(ns + "Update", new System.Xml.Linq.XElement(ns + "CustomerCard",
                new System.Xml.Linq.XElement(ns + "Key", key), new System.Xml.Linq.XElement(ns + "City", city))));
        }

        static System.Xml.Linq.XDocument CustomerCardCall(ErpStandIn erp, string method, System.Xml.Linq.XElement body)
        {
            return PageCall(erp, "CustomerCard", method, body);
        }

        /// <summary>Another client's SOAP call to a page of the stand-in.</summary>
        static System.Xml.Linq.XDocument PageCall(ErpStandIn erp, string page, string method, System.Xml.Linq.XElement body)
        {
            System.Xml.Linq.XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            using (var client = new System.Net.WebClient())
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "urn:microsoft-dynamics-schemas/page/" + page.ToLowerInvariant() + ":" + method;
                client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("ADMIN:Admin#2026"));
                var envelope = new System.Xml.Linq.XElement(soap + "Envelope", new System.Xml.Linq.XElement(soap + "Body", body));
                return System.Xml.Linq.XDocument.Parse(client.UploadString("http://127.0.0.1:" + erp.Port + "/ERP/WS/ACME/Page/" + page, envelope.ToString()));
            }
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
                TapCell(list, index, 0);
            });
        }

        // The login downloaded the offline Items (four, in chunks of three): a first read of three, then one from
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
