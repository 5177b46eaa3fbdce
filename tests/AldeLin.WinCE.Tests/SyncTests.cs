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
            EditField(OpenItemCard("1896-S Athens Desk"), "Description", "Athens Desk, oak");
            Check(WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("Description | Athens Desk, oak") ? "shown" : null) != null, "the card shows the edit");
        }

        /// <summary>Taps the list row and waits for its card.</summary>
        static CardForm OpenItemCard(string row)
        {
            TapRow(View<ListForm>(), "FirstLineColId", row);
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

        // (e) From the open card's menu the user goes offline: the home pages then show the offline Items, whose
        // list and card open from the local database.
        static void GoingOfflineShowsTheOfflineItems()
        {
            ChooseFromMenu(View<CardForm>(), "MENU_GO_OFFLINE");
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
            var box = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), 60);
            string message = OnUi(() => Field<UILabel>(box, "_MessageLabel").Text);
            Console.WriteLine("  asked: " + message.Replace("\n", " "));
            Check(message.IndexOf(says, StringComparison.OrdinalIgnoreCase) >= 0, "the box says " + says + ": " + message);
            var buttons = OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().ToList());
            Click(first ? buttons.First() : buttons.Last());
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(box) ? null : "answered");
            return message;
        }

        /// <summary>Opens the page header's menu and chooses the item of the given id.</summary>
        static void ChooseFromMenu(Control page, string id)
        {
            Click(OnUi(() => Field<UIButton>(Find<HeaderControl>(page), "_ImageMenuButton")));
            var menu = WaitFor(() => Application.OpenForms.OfType<ModalMenu>().FirstOrDefault());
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
