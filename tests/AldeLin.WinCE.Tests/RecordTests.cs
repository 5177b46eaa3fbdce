using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.List;
using AldeLin.Utils.CustomMessageBox;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Add on the Customers list opens a new card that asks for the required name; the name entered, the stand-in
        // creates the customer under the next number and the list shows it.
        static void AddCreatesACustomer(ErpStandIn erp)
        {
            Click(Field<UIElement>(Field<HeaderControl>(View<CardForm>(), "_Header"), "_CloseButton"));
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            Click(ToolbarButton(View<ListForm>(), "Add"));
            var card = WaitFor(() => View<CardForm>());
            Check(Rows(card, "FirstLineColId").SequenceEqual(new[] { "Name" }), "the new card asks for the required name first");

            TapRow(card, "FirstLineColId", "Name");
            var editor = WaitFor(() => View<AldeLin.Card.ModifyControl.TextControl>());
            OnUi(() => Field<UITextBox>(editor, "_TextBox").Text = "Fabrikam Inc.");
            MenuClick(editor, "OK");
            var fields = WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains("No. | C00051") ? Rows(card, "FirstLineColId", "SecondLineColId") : null);
            Console.WriteLine("  card rows: " + string.Join(" / ", fields));
            Check(erp.Table("Customer").Contains("<No>C00051</No>\n    <Name>Fabrikam Inc.</Name>"), "the stand-in holds the new customer");

            Click(Field<UIElement>(Field<HeaderControl>(card, "_Header"), "_CloseButton"));
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            var customers = Rows(View<ListForm>(), "FirstLineColId");
            Console.WriteLine("  list rows: " + string.Join(" / ", customers));
            Check(customers.Contains("C00051 Fabrikam Inc."), "the list shows the new customer");
        }

        // Delete on the new customer's card asks; answered yes, the stand-in deletes the customer, the card closes and
        // the list shows the five customers again.
        static void DeleteOnTheCardDeletesTheCustomer(ErpStandIn erp)
        {
            TapRow(View<ListForm>(), "FirstLineColId", "C00051 Fabrikam Inc.");
            var card = WaitFor(() => View<CardForm>());
            // The question is a modal box: the tap returns when it is answered.
            var tap = new Thread(() => Click(ToolbarButton(card, "Delete")));
            tap.Start();
            var question = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            string message = OnUi(() => Field<UILabel>(question, "_MessageLabel").Text);
            Check(message == "Are you sure you want to delete it?", "Delete asks first: " + message);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(question).Children.OfType<UIButton>().First()));

            tap.Join();
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            var customers = WaitFor(() => Rows(View<ListForm>(), "FirstLineColId").Count == 5 ? Rows(View<ListForm>(), "FirstLineColId") : null);
            Check(!customers.Contains("C00051 Fabrikam Inc."), "the list no longer shows the customer");
            Check(!erp.Table("Customer").Contains("<No>C00051</No>"), "the stand-in no longer holds the customer");
        }

        /// <summary>A click on the menu command of the view's form that shows the text.</summary>
        static void MenuClick(Control view, string text)
        {
            OnUi(() => view.FindForm().Menu.MenuItems.Cast<MenuItem>().First(i => i.Text == text).PerformClick());
        }

        /// <summary>The toolbar button of the view that shows the title.</summary>
        static UIButton ToolbarButton(Control view, string title)
        {
            return OnUi(() => Field<UIUniformGrid>(Field<CustomToolbar>(view, "_Toolbar"), "_ToolbarGrid").Children.OfType<UIButton>()
                .FirstOrDefault(b => ((MNMenuItem)b.Tag).Title == title));
        }
    }
}
