using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Synchronization;
using AldeLin.Utils.CustomMessageBox;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        static void OfflineChangesAreUploaded(ErpStandIn erp)
        {
            GoingOfflineShowsTheOfflineItems();

            // An edit offline: the card shows the new value from the local database.
            var list = View<ListForm>();
            EditField(OpenItemCard("1896-S Athens Desk"), "Description", "Athens Desk, oak");
            // The list behind the card shows the stored card once the update has gone to the change log.
            WaitFor(() => Find<AdvancedList>(list).DataRows.Cast<Row>().Any(r => (string)r["FirstLineColId"] == "1896-S Athens Desk, oak") ? "saved" : null);
            Check(Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("Description | Athens Desk, oak"), "the card shows the edit");

            // An edit of the blocked item, which the ERP refuses.
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(View<CardForm>()), "_CloseButton")));
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            EditField(OpenItemCard("1908-S London Swivel Chair, blue"), "Description", "London Swivel Chair, red");
            WaitFor(() => Find<AdvancedList>(list).DataRows.Cast<Row>().Any(r => (string)r["FirstLineColId"] == "1908-S London Swivel Chair, red") ? "saved" : null);

            // The synchronisation view lists the pending changes; its upload replays them to the ERP.
            ChooseFromMenu(View<CardForm>(), "MENU_SYNC");
            var sync = WaitFor(() => View<SynchronizationForm>());
            var pending = Rows(sync, "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  pending: " + string.Join(" / ", pending));
            Check(pending.Count == 2, "both edits are pending");
            ClickToolbar(sync, "BUTTON_ID_SYNC");
            Answer("Synchronization", false);
            Check((string)ErpRecord(erp, "Item", "1896-S").Element("Description") == "Athens Desk, oak", "the ERP holds the offline edit");
            Check((string)ErpRecord(erp, "Item", "1908-S").Element("Description") == "London Swivel Chair, blue", "the ERP kept the blocked item");
            var done = Rows(View<SynchronizationForm>(), "FirstLineColId", "SecondLineColId", "ErrorColId");
            Console.WriteLine("  synchronised: " + string.Join(" / ", done));
            Check(done.Any(r => r.Contains("because it is blocked")), "the refused change shows the ERP's error");

            // Reverting the changes and refreshing the offline data puts the local value of the refused change back.
            ClickToolbar(View<SynchronizationForm>(), "BUTTON_ID_DISMISS_ALL");
            Answer("revert all changes", true);
            // The view offers to refresh the offline data: the local data is rebuilt from the ERP's and the changes
            // left, so the refused value goes.
            Answer("refresh the offline data", true);
            // The download asks once more, as at a login.
            Answer("refresh the offline data", true);
            WaitFor(() => Application.OpenForms.OfType<AldeLin.Utils.BackgroundWorkHelper.ProgressForm>().Any(f => f.Visible) ? null : "downloaded", 60);
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(View<SynchronizationForm>()), "_CloseButton")));
            var home = WaitFor(() => View<SynchronizationForm>() == null ? View<HomeForm>() : null);
            TapRow(home, "TitleColId", "Items");
            var items = Rows(WaitFor(() => View<ListForm>()), "FirstLineColId");
            Console.WriteLine("  after revert: " + string.Join(" / ", items));
            Check(items.Contains("1908-S London Swivel Chair, blue") && items.Contains("1896-S Athens Desk, oak"), "the refused change is reverted locally, the uploaded one kept");

            // A new item created offline.
            list = View<ListForm>();
            ClickToolbar(list, "ADD", false);
            var card = WaitFor(() => View<CardForm>());
            EditField(card, "Description", "Rome Side Table");
            WaitFor(() => Find<AdvancedList>(list).DataRows.Cast<Row>().Any(r => ((string)r["FirstLineColId"]).EndsWith("Rome Side Table")) ? "saved" : null);
            ChooseFromMenu(card, "MENU_SYNC");
            sync = WaitFor(() => View<SynchronizationForm>());
            pending = Rows(sync, "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  pending: " + string.Join(" / ", pending));
            ClickToolbar(sync, "BUTTON_ID_SYNC");
            Answer("Synchronization finished successfully", false);
            // The ERP numbers the new item after the highest one.
            var created = ErpRecord(erp, "Item", "1909-S");
            Check(created != null && (string)created.Element("Description") == "Rome Side Table", "the ERP holds the item created offline");

            // A deletion offline: the upload deletes the item in the ERP, which notes it for the offline pages.
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(View<SynchronizationForm>()), "_CloseButton")));
            home = WaitFor(() => View<SynchronizationForm>() == null ? View<HomeForm>() : null);
            TapRow(home, "TitleColId", "Items");
            card = OpenItemCard("1906-S Athens Mobile Pedestal");
            var asked = TapAndAnswer(ToolbarButton(card, "Delete"));
            Check(asked.SequenceEqual(new[] { "Are you sure you want to delete it?" }), "Delete asks first: " + string.Join(" / ", asked));
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            ChooseFromMenu(View<ListForm>(), "MENU_SYNC");
            sync = WaitFor(() => View<SynchronizationForm>());
            ClickToolbar(sync, "BUTTON_ID_SYNC");
            Answer("Synchronization finished successfully", false);
            Check(ErpRecord(erp, "Item", "1906-S") == null, "the ERP no longer holds the item deleted offline");
            Check(File.ReadAllText(Path.Combine(erp.Data, "tables", "AldeLinDeletion.xml")).Contains("<Record_ID>Item: 1906-S</Record_ID>"), "the ERP notes the deletion for the offline pages");
        }

        /// <summary>The record of the ERP stand-in's table file whose No is the given one, or null.</summary>
        static XElement ErpRecord(ErpStandIn erp, string table, string no)
        {
            try
            {
                var doc = XDocument.Load(Path.Combine(erp.Data, "tables", table + ".xml"));
                return doc.Root.Elements("Record").FirstOrDefault(r => (string)r.Element("No") == no);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Clicks the page toolbar's button of the given id. The click is posted to the window's thread, as a
        /// button that asks a question first holds that thread in its message box until it is answered.
        /// </summary>
        static void ClickToolbar(Control page, string id, bool post = true)
        {
            var button = OnUi(() =>
            {
                var toolbar = Find<CustomToolbar>(page);
                var grid = Find<Resco.UIElements.Controls.UIElementPanelControl>(toolbar);
                var b = Descendants(grid.Children).OfType<UIButton>().FirstOrDefault(c => c.Tag is MNMenuItem && ((MNMenuItem)c.Tag).Id == id);
                Check(b != null, "the toolbar offers " + id);
                return b;
            });
            if (post)
                _MainForm.BeginInvoke(new Action(() => Click(button)));
            else
                Click(button);
        }

        static System.Collections.Generic.IEnumerable<UIElement> Descendants(System.Collections.IEnumerable children)
        {
            foreach (UIElement child in children)
            {
                yield return child;
                var inner = child.GetType().GetProperty("Children");
                if (inner != null && inner.GetValue(child, null) is System.Collections.IEnumerable more)
                    foreach (var d in Descendants(more))
                        yield return d;
            }
        }

        /// <summary>Taps the list row and waits for its card.</summary>
        static CardForm OpenItemCard(string row)
        {
            // the list may still be opening from the home row the test tapped
            var list = WaitFor(() => View<ListForm>());
            Rows(list, "FirstLineColId");
            TapRow(list, "FirstLineColId", row);
            return WaitFor(() => View<CardForm>());
        }

        /// <summary>Taps the card's field row, types the value into the editor and confirms it.</summary>
        static void EditField(CardForm card, string caption, string value)
        {
            TapRow(card, "FirstLineColId", caption);
            var editor = WaitFor(() => View<AldeLin.Card.ModifyControl.TextControl>());
            OnUi(() =>
            {
                Field<UITextBox>(editor, "_TextBox").Text = value;
                editor.FindForm().Menu.MenuItems[0].PerformClick();
            });
            WaitFor(() => View<AldeLin.Card.ModifyControl.TextControl>() == null ? "closed" : null);
        }

        // From the open card's menu the user goes offline: the home pages then show the offline Items, whose
        // list and card open from the local database.
        static void GoingOfflineShowsTheOfflineItems()
        {
            // The page on top: the card or list the earlier tests left open.
            ChooseFromMenu(View<CardForm>() ?? (Control)View<ListForm>(), "MENU_GO_OFFLINE");
            Answer("refresh the offline data", true);
            var home = WaitFor(() => View<HomeForm>() != null && View<CardForm>() == null && View<ListForm>() == null ? View<HomeForm>() : null, 60);
            var titles = WaitFor(() => { var t = Rows(home, "TitleColId"); return t.Contains("Items") ? t : null; }, 60);
            Console.WriteLine("  offline home rows: " + string.Join(" | ", titles));

            TapRow(home, "TitleColId", "Items");
            var items = Rows(WaitFor(() => View<ListForm>()), "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  offline list rows: " + string.Join(" / ", items));
            Check(items.Any(r => r.StartsWith("1896-S Athens Desk")), "the offline list shows the downloaded items");
        }

        /// <summary>Waits for the message box that says the text and answers it with its first (yes/OK) or last button.</summary>
        static string Answer(string says, bool first)
        {
            var box = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), 60, boxAwaited: true);
            string message = OnUi(() => Field<UILabel>(box, "_MessageLabel").Text);
            Console.WriteLine("  asked: " + message.Replace("\n", " "));
            Check(message.IndexOf(says, StringComparison.OrdinalIgnoreCase) >= 0, "the box says " + says + ": " + message);
            var buttons = OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().ToList());
            Click(first ? buttons.First() : buttons.Last());
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(box) ? null : "answered", boxAwaited: true);
            return message;
        }

        /// <summary>Opens the page header's menu and chooses the item of the given id.</summary>
        static void ChooseFromMenu(Control page, string id)
        {
            // a click while the page still redraws after its start-up work is lost: the user clicks again
            var menu = ClickUntilShown(() => Click(OnUi(() => Field<UIButton>(Find<HeaderControl>(page), "_ImageMenuButton"))),
                () => Application.OpenForms.OfType<ModalMenu>().FirstOrDefault());
            OnUi(() =>
            {
                var list = Find<AdvancedList>(menu);
                var row = list.DataRows.Cast<Row>().FirstOrDefault(r => ((MNMenuItem)r.Tag).Id == id);
                Check(row != null, "the menu offers " + id + "; it offers " + string.Join(", ", list.DataRows.Cast<Row>().Select(r => ((MNMenuItem)r.Tag).Id)));
                row.Selected = true;
                menu.PressMenuItem();
            });
        }
    }
}
