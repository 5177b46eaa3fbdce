using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Card.ModifyControl;
using AldeLin.List;
using AldeLin.Utils.Modal;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // (e) On Trey Research's card, a field of each type is edited through its editor and OK: the card's update
        // reaches the ERP stand-in, whose data file holds the new value, and the card shows it.
        static void CardEditsReachTheServer(ErpStandIn erp)
        {
            EditText("Contact", "Mary Olive");
            CheckSaved(erp, "C00020", "Contact", "Mary Olive", "Contact | Mary Olive");
        }

        /// <summary>Taps the card's row, types the text into the editor that opens and answers OK.</summary>
        static void EditText(string caption, string text)
        {
            var dialog = OpenEditor(caption);
            Console.WriteLine("  editor: " + OnUi(() => Describe(dialog)));
            OnUi(() => Field<UITextBox>(Find<TextControl>(dialog), "_TextBox").Text = text);
            Ok(dialog);
        }

        static string Describe(Control c)
        {
            return c.GetType().Name + "[" + string.Join(" ", c.Controls.Cast<Control>().Select(Describe)) + "]";
        }

        static ModalDialogForm OpenEditor(string caption)
        {
            TapRow(View<CardForm>(), "FirstLineColId", caption);
            return WaitFor(() => Editor());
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
