using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Utils;
using AldeLin;
using AldeLin.Utils.CustomMessageBox;
using Resco.Controls.AdvancedList;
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

            // A page action before the required field is filled shows the code's message.
            var asked = TapAndAnswer(ToolbarButton(card, "Raise credit limit"));
            Check(asked.SequenceEqual(new[] { "Please fill in the key fields." }), "the required name is asked for: " + string.Join(" / ", asked));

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
            var asked = TapAndAnswer(ToolbarButton(card, "Delete"));
            Check(asked.SequenceEqual(new[] { "Are you sure you want to delete it?" }), "Delete asks first: " + string.Join(" / ", asked));
            WaitFor(() => View<CardForm>() == null ? "closed" : null);
            var customers = WaitFor(() => Rows(View<ListForm>(), "FirstLineColId").Count == 5 ? Rows(View<ListForm>(), "FirstLineColId") : null);
            Check(!customers.Contains("C00051 Fabrikam Inc."), "the list no longer shows the customer");
            Check(!erp.Table("Customer").Contains("<No>C00051</No>"), "the stand-in no longer holds the customer");
        }

        // A page action of the configuration on a customer's card: the stand-in's function raises the customer's
        // credit limit and answers with a message, which the card shows; refreshed, the card shows the new limit.
        static void APageActionRunsTheFunction(ErpStandIn erp)
        {
            // The function raises the stand-in's credit limit by 1000, from what an earlier job left it at.
            decimal raised = decimal.Parse((string)ErpRecord(erp, "Customer", "C00020").Element("Credit_Limit_LCY"), CultureInfo.InvariantCulture) + 1000;
            TapRow(View<ListForm>(), "FirstLineColId", "C00020 Trey Research");
            var card = WaitFor(() => View<CardForm>());
            var shown = new List<string>();
            var watching = true;
            var watch = new Thread(() =>
            {
                while (watching)
                {
                    // a toast's text counts where it shows: its label's top left inside the toast on the screen
                    foreach (var toast in OnUi(() => Application.OpenForms.OfType<ToastMessageBoxForm>().Where(t => t.Visible).Select(t => Field<UILabel>(t, "_Label")).Where(TextShows).Select(l => l.Text).ToList()))
                        if (!shown.Contains(toast))
                            shown.Add(toast);
                    Thread.Sleep(100);
                }
            });
            watch.Start();
            var asked = TapAndAnswer(ToolbarButton(card, "Raise credit limit"));
            Check(asked.SequenceEqual(new[] { "Do you want to run Raise credit limit?" }), "the function is confirmed first: " + string.Join(" / ", asked));
            WaitFor(() => shown.Contains(string.Format(CultureInfo.InvariantCulture, "The credit limit of C00020 is now {0}.", raised)) ? "shown" : null);
            watching = false;
            watch.Join();
            Console.WriteLine("  shown: " + string.Join(" / ", shown));
            Check(erp.Table("Customer").Contains(string.Format(CultureInfo.InvariantCulture, "<Credit_Limit_LCY>{0}</Credit_Limit_LCY>", raised)), "the stand-in raised the limit");
            Click(ToolbarButton(card, "Refresh"));
            WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains("Credit Limit (LCY) | " + raised.ToString("N2", CultureInfo.GetCultureInfo("en-US"))) ? "refreshed" : null);
        }

        // The Customer reports of the home menu: the report's request card takes a city; Create report has the stand-in make
        // the report of the customers there, which is saved and handed to the system to open. (This machine has no
        // program for PDF files that Mono's shell start runs: the code's own message says so.)
        static void AReportIsSavedAndOpened(ErpStandIn erp)
        {
            TapRow(View<HomeForm>(), "TitleColId", "Customer reports");
            var reports = WaitFor(() => View<ListForm>() != null && Find<AdvancedList>(View<ListForm>()).DataRows.Cast<Row>().Any(r => (string)r["FirstLineColId"] == "Customers by city") ? View<ListForm>() : null);
            TapRow(reports, "FirstLineColId", "Customers by city");
            var card = WaitFor(() => View<CardForm>());
            TapRow(card, "FirstLineColId", "City");
            var editor = WaitFor(() => View<AldeLin.Card.ModifyControl.TextControl>());
            OnUi(() => Field<UITextBox>(editor, "_TextBox").Text = "Chicago");
            MenuClick(editor, "OK");
            WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains("City | Chicago") ? "entered" : null);

            var asked = TapAndAnswer(ToolbarButton(card, "Create report"));
            Check(asked.SequenceEqual(new[] { "No application was found to open it." }), "the report is handed to the system to open: " + string.Join(" / ", asked));
            var file = MNPlatform.Inst.SystemFileHelper.GetFullPath(SessionManager.Instance.FileHelper.GetTempFilePathWithFileName("CustomerReport.pdf"));
            var report = File.ReadAllText(file, System.Text.Encoding.GetEncoding("iso-8859-1"));
            Console.WriteLine("  saved: " + file);
            Check(report.StartsWith("%PDF-"), "the report is saved as the PDF the stand-in sent");
            Check(report.Contains("(C00020  Trey Research  Chicago)") && !report.Contains("Adatum"), "the report lists the customers in the city");
        }

        /// <summary>
        /// A tap that brings up boxes (shown modally: the tap returns once they are answered); each box is answered
        /// with its first button (Yes, OK). The boxes' texts in turn.
        /// </summary>
        static List<string> TapAndAnswer(UIElement element)
        {
            Exception failed = null;
            var tap = new Thread(() => { try { Click(element); } catch (Exception ex) { failed = ex; } });
            tap.Start();
            var asked = new List<string>();
            for (var box = WaitFor(() => failed == null ? Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault() : throw failed, boxAwaited: true); box != null;
                box = NextBox(tap))
            {
                asked.Add(BoxText(box));
                Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().First()));
                WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(box) ? null : "answered", boxAwaited: true);
            }
            tap.Join();
            return asked;
        }

        /// <summary>The next box the tap brings up: a box shown within a second after the tap returned, or while it waits.</summary>
        static MessageBoxForm NextBox(Thread tap)
        {
            tap.Join(1000);
            Thread.Sleep(1000);
            return OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
        }

        /// <summary>Whether the label's text shows: its top left corner on its host, inside its window on the screen.</summary>
        static bool TextShows(UILabel label)
        {
            try
            {
                Control host;
                var point = ShownAt(label, false, out host);
                CheckShown(host, point, "the text " + label.Text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A click on the menu command of the view's form that shows the text.</summary>
        static void MenuClick(Control view, string text)
        {
            OnUi(() =>
            {
                var items = view.FindForm().Menu.MenuItems.Cast<MenuItem>().ToList();
                Check(items.Any(i => i.Text == text), "the menu offers " + text + ": " + string.Join(", ", items.Select(i => i.Text)));
                items.First(i => i.Text == text).PerformClick();
            });
        }

        /// <summary>The toolbar button of the view that shows the title.</summary>
        static UIButton ToolbarButton(Control view, string title)
        {
            return OnUi(() => Field<UIUniformGrid>(Field<CustomToolbar>(view, "_Toolbar"), "_ToolbarGrid").Children.OfType<UIButton>()
                .FirstOrDefault(b => ((MNMenuItem)b.Tag).Title == title));
        }
    }
}
