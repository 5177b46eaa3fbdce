using System.Linq;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Synchronization;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Offline, from the offline home the last login left: an item is edited while another user changes it on the
        // ERP; the upload is refused, the failed change's row reopens the card with the ERP's values and the change,
        // and its toolbar's Restart replays the change on the ERP's copy.
        static void ARefusedChangeIsRepairedFromItsCard(ErpStandIn erp)
        {
            TapRow(WaitFor(() => View<HomeForm>()), "TitleColId", "Items");
            var list = WaitFor(() => View<ListForm>());
            EditField(OpenItemCard("1900-S Paris Guest Chair, black"), "Description", "Paris Guest Chair, white");
            // the list behind the card shows the stored card once the update has gone to the change log
            WaitFor(() => Find<AdvancedList>(list).DataRows.Cast<Row>().Any(r => (string)r["FirstLineColId"] == "1900-S Paris Guest Chair, white") ? "saved" : null);
            XNamespace ns = "urn:microsoft-dynamics-schemas/page/itemlist";
            var read = PageCall(erp, "ItemList", "ReadMultiple", new XElement(ns + "ReadMultiple",
                new XElement(ns + "filter", new XElement(ns + "Field", "No"), new XElement(ns + "Criteria", "1900-S"))));
            PageCall(erp, "ItemList", "Update", new XElement(ns + "Update", new XElement(ns + "ItemList",
                new XElement(ns + "Key", read.Descendants(ns + "Key").First().Value), new XElement(ns + "Unit_Price", "199"))));

            ChooseFromMenu(View<CardForm>(), "MENU_SYNC");
            var sync = WaitFor(() => View<SynchronizationForm>());
            ClickToolbar(sync, "BUTTON_ID_SYNC");
            Answer("modified by another user", false);
            var failed = Rows(sync, "FirstLineColId", "SecondLineColId", "ErrorColId");
            System.Console.WriteLine("  refused: " + string.Join(" / ", failed));
            Check(failed.Any(r => r.StartsWith("Items: 1900-S") && r.EndsWith("The record has been modified by another user.")), "the refused change shows the ERP's error");

            TapRow(sync, "FirstLineColId", "Items: 1900-S Paris Guest Chair, white");
            var card = WaitFor(() => View<CardForm>());
            var rows = WaitFor(() => { var r = Rows(card, "FirstLineColId", "SecondLineColId"); return r.Contains("Unit Price | 199.00") ? r : null; });
            Check(rows.Contains("Description | Paris Guest Chair, white"), "the card shows the change on the ERP's values: " + string.Join(" / ", rows));
            // the card's toolbar is the repair one
            var restart = WaitFor(() => ToolbarButton(card, "Restart"));
            _MainForm.BeginInvoke(new System.Action(() => Click(restart)));
            Answer("Synchronization finished successfully", false);
            var item = ErpRecord(erp, "Item", "1900-S");
            Check((string)item.Element("Description") == "Paris Guest Chair, white" && (string)item.Element("Unit_Price") == "199",
                "the ERP holds the repaired change and the other user's price: " + item);
            // the synchronisation view closes to the offline home
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(View<SynchronizationForm>()), "_CloseButton")));
            WaitFor(() => View<SynchronizationForm>() == null ? View<HomeForm>() : null);
        }
    }
}
