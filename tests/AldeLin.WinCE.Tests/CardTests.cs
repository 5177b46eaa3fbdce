using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Card.ModifyControl;
using AldeLin.List;
using AldeLin.Utils.Modal;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // On Trey Research's card, a field of each type is edited through its editor and OK: the card's update
        // reaches the ERP stand-in, whose data file holds the new value, and the card shows it.
        static void CardEditsReachTheServer(ErpStandIn erp)
        {
            EditText("Contact", "Mary Olive");
            CheckSaved(erp, "C00020", "Contact", "Mary Olive", "Contact | Mary Olive");
            EditText("Visits per Month", "6");
            CheckSaved(erp, "C00020", "Visits_per_Month", "6", "Visits per Month | 6");
            EditText("Credit Limit (LCY)", "3100.75");
            CheckSaved(erp, "C00020", "Credit_Limit_LCY", "3100.75", "Credit Limit (LCY) | 3,100.75");

            // the date picker's drop-down button, then the day 28 of the calendar's month (January 2027, the customer's date)
            var dialog = OpenEditor("Next Visit Date");
            OnUi(() =>
            {
                var picker = Field<DateTimePicker>(Find<DateTimeControl>(dialog), "_DatePicker");
                var arrow = (System.Drawing.Rectangle)Property(picker, "drop_down_arrow_rect");
                TapAt(picker, new System.Drawing.Point(arrow.X + arrow.Width / 2, arrow.Y + arrow.Height / 2), "the date's drop-down button");
                var calendar = Field<MonthCalendar>(picker, "month_calendar");
                var day = Enumerable.Range(0, calendar.Width * calendar.Height).Select(i => new System.Drawing.Point(i % calendar.Width, i / calendar.Width))
                    .First(p => calendar.HitTest(p).HitArea == MonthCalendar.HitArea.Date && calendar.HitTest(p).Time.Date == new DateTime(2027, 1, 28));
                TapAt(calendar, day, "the calendar's day 28");
            });
            Ok(dialog);
            CheckSaved(erp, "C00020", "Next_Visit_Date", "2027-01-28", "Next Visit Date | 01/28/2027");
            // the editor's Current saves today's date at once, its Clear no date (the ERP's blank date)
            foreach (var button in new[] { "_CurrentButton", "_ClearButton" })
            {
                dialog = OpenEditor("Next Visit Date");
                OnUi(() => { var b = Field<Button>(Find<DateTimeControl>(dialog), button); CheckShown(b, new System.Drawing.Point(b.Width / 2, b.Height / 2), b.Text); b.PerformClick(); });
                WaitFor(() => Editor() == null ? "closed" : null);
                WaitFor(() => ServerValue(erp, "C00020", "Next_Visit_Date") == (button == "_ClearButton" ? "0001-01-01" : DateTime.Today.ToString("yyyy-MM-dd")) ? "saved" : null);
            }

            dialog = OpenEditor("Opening Time");
            OnUi(() => Field<DateTimePicker>(Find<DateTimeControl>(dialog), "_TimePicker").Value = new DateTime(2012, 12, 12, 10, 15, 0));
            Ok(dialog);
            CheckSaved(erp, "C00020", "Opening_Time", "10:15:00.0000000", "Opening Time | 10:15");

            dialog = OpenEditor("Last Visit Date Time");
            OnUi(() =>
            {
                Field<DateTimePicker>(Find<DateTimeControl>(dialog), "_DatePicker").Value = new DateTime(2026, 12, 11);
                Field<DateTimePicker>(Find<DateTimeControl>(dialog), "_TimePicker").Value = new DateTime(2012, 12, 12, 16, 45, 0);
            });
            Ok(dialog);
            CheckSaved(erp, "C00020", "Last_Visit_Date_Time", "2026-12-11T16:45:00.000Z", "Last Visit Date Time | 12/11/2026 16:45");

            dialog = OpenEditor("Privacy Blocked");
            OnUi(() => Field<CheckBox>(Find<BoolControl>(dialog), "_CheckBox").Checked = true);
            Ok(dialog);
            CheckSaved(erp, "C00020", "Privacy_Blocked", "true", "Privacy Blocked | Yes");

            // an option is chosen in the check list of its captions
            dialog = OpenEditor("Blocked");
            TapRow(dialog, "FirstLineColId", "Invoice");
            Ok(dialog);
            CheckSaved(erp, "C00020", "Blocked", "Invoice", "Blocked | Invoice");
        }

        // A field with a relation opens its related list: the chosen salesperson's code fills the field.
        static void CardLookupFillsTheField(ErpStandIn erp)
        {
            var dialog = OpenEditor("Salesperson Code");
            var rows = Rows(Find<RelatedListForm>(dialog), "FirstLineColId", "SecondLineColId");
            Check(rows.Contains("LT | Linda Terry"), "the lookup lists the salespeople: " + string.Join(" / ", rows));
            // a tap on a row chooses it and closes the lookup
            TapRow(dialog, "FirstLineColId", "LT");
            WaitFor(() => Editor() == null ? "closed" : null);
            CheckSaved(erp, "C00020", "Salesperson_Code", "LT", "Salesperson Code | Linda Terry");
        }

        // A value over the field's maximum shows the limit's message in a box, keeps the editor open and is not
        // saved; the +/- buttons of a quantity change it by its increment.
        static void CardRefusesAValueOverItsMaximum(ErpStandIn erp)
        {
            var dialog = OpenEditor("Visits per Month");
            OnUi(() => Field<UITextBox>(Find<TextControl>(dialog), "_TextBox").Text = "40");
            // OK shows the box modally: the click is posted, not waited for
            OnUi(() => dialog.BeginInvoke(new Action(() => dialog.Menu.MenuItems[0].PerformClick())));
            var box = WaitFor(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().FirstOrDefault());
            string message = BoxText(box);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().First()));
            WaitFor(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().Any() ? null : "answered");
            Check(message == AldeLin.Resources.Strings.Strings.INC_DEC_LIMIT_REACHED + " (31)", "the box names the limit: " + message);
            Check(Editor() == dialog, "the editor stays open");
            OnUi(() => dialog.Menu.MenuItems[dialog.Menu.MenuItems.Count - 1].PerformClick());
            WaitFor(() => Editor() == null ? "closed" : null);
            Check(ServerValue(erp, "C00020", "Visits_per_Month") == "6", "the refused value is not saved");

            TapCard("Visits per Month", "incButton");
            CheckSaved(erp, "C00020", "Visits_per_Month", "7", "Visits per Month | 7");
            TapCard("Visits per Month", "decButton");
            CheckSaved(erp, "C00020", "Visits_per_Month", "6", "Visits per Month | 6");
        }

        /// <summary>Taps the card's row, types the text into the editor that opens and answers OK.</summary>
        static void EditText(string caption, string text)
        {
            var dialog = OpenEditor(caption);
            OnUi(() => Field<UITextBox>(Find<TextControl>(dialog), "_TextBox").Text = text);
            Ok(dialog);
        }

        /// <summary>
        /// A tap on a cell of the card's row that shows the caption: its field name near its left edge (the middle
        /// of a quantity row holds its +/- buttons), or a button cell ("incButton", "decButton") in its middle.
        /// </summary>
        static void TapCard(string caption, string cell = "textCellName")
        {
            // as a user, once the work the last tap started (an update and its refresh) has ended: the core runs one
            // background work at a time and drops a tap that would start another, and a +/- tap on a row whose update
            // has not come back yet
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress
                || Field<System.Collections.Generic.IList<AldeLin.Card.CardItemRow>>(View<CardForm>(), "_Rows").Any(r => r.IsUpdateInProgress) ? null : "idle");
            OnUi(() =>
            {
                var list = Find<AdvancedList>(View<CardForm>());
                int index = list.DataRows.Cast<Row>().ToList().FindIndex(r => (string)r["FirstLineColId"] == caption);
                Check(index >= 0, "the card shows " + caption);
                list.EnsureVisible(index);
                var cells = list.DataRows[index].Template.CellTemplates;
                TapCell(list, index, cells.IndexOf(cells.First(c => c.Name == cell)), cell == "textCellName" ? 8 : -1);
            });
        }

        static ModalDialogForm OpenEditor(string caption)
        {
            // a tap while the card still redraws after the last update is lost: the user taps again
            return ClickUntilShown(() => TapCard(caption), Editor);
        }

        /// <summary>The dialog's first command, OK, and the dialog closes.</summary>
        static void Ok(ModalDialogForm dialog)
        {
            OnUi(() => dialog.Menu.MenuItems[0].PerformClick());
            WaitFor(() => Editor() == null ? "closed" : null);
        }

        /// <summary>The shown dialog with buttons, a field editor (the program shows its pages as dialogs without).</summary>
        static ModalDialogForm Editor()
        {
            return OnUi(() => Application.OpenForms.OfType<ModalDialogForm>().FirstOrDefault(f => f.Visible && f.Menu.MenuItems.Count > 0));
        }

        static void CheckSaved(ErpStandIn erp, string no, string field, string value, string row)
        {
            WaitFor(() => ServerValue(erp, no, field) == value ? "saved" : null);
            WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains(row) ? "shown" : null);
        }

        static string ServerValue(ErpStandIn erp, string no, string field)
        {
            var table = XDocument.Load(Path.Combine(erp.Data, "tables", "Customer.xml"));
            return table.Root.Elements("Record").Where(r => (string)r.Element("No") == no).Select(r => (string)r.Element(field)).FirstOrDefault();
        }
    }
}
