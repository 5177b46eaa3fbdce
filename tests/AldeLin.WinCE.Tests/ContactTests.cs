using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Card.Contact;
using AldeLin.List;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Contacts: in a data copy the customer card's Contact is the contact's name and a phone number field joins it
        // (as in the Android test). With no SIM the card offers no import or export; with the SIM stand-in's phone book
        // (ALDELIN_SIM_PHONEBOOK) the card's Import/Export exports Relecloud's contact to it (a second time: the name is
        // already there). Alpine Ski House has no phone number to export; a phone book entry imported there fills its
        // fields, which the stand-in saves.
        static void AContactIsExportedToTheSimAndImportedIntoACard()
        {
            string phoneBook = Path.Combine(Path.GetTempPath(), "aldelin-wince-sim-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(phoneBook, "Mary Hall\t+13035550199\n");
            try
            {
                using (var erp = ErpStandIn.Start(AldeLin.Tests.Shared.ContactData.Prepare))
                {
                    LogInToANewConfiguration("Contacts", erp);
                    TapRow(BackToTheOnlineHome(), "TitleColId", "Customers");
                    var card = OpenCustomerCard("C00050 Relecloud", "Phone No. | +14255550100");
                    Check(ToolbarButton(card, Strings.MENU_IMPORT_EXPORT) == null && ToolbarButton(card, Strings.MENU_EXPORT) == null, "with no SIM the card offers no export");
                    CloseCard(card);

                    Environment.SetEnvironmentVariable(Resco.Phone.SIM.Sim.PhoneBookVariable, phoneBook);
                    card = OpenCustomerCard("C00050 Relecloud", "Phone No. | +14255550100");
                    ImportExport(card, "MENU_ID_EXPORT");
                    WaitFor(() => File.ReadAllLines(phoneBook).Contains("Eva Cruz\t+14255550100") ? "exported" : null);
                    ImportExport(card, "MENU_ID_EXPORT");
                    Answer(Strings.ERROR_EXPORT_NAME_ALREADY_EXISTS, true);
                    Check(File.ReadAllLines(phoneBook).Count(l => l.StartsWith("Eva Cruz\t")) == 1, "the name is in the phone book once");
                    CloseCard(card);

                    card = OpenCustomerCard("C00040 Alpine Ski House", "No. | C00040");
                    // Tom Hall has no phone number to export
                    ImportExport(card, "MENU_ID_EXPORT");
                    Answer(Strings.ERROR_EXPORT_EMPTY_PHONE_NUMBER, true);
                    ImportExport(card, "MENU_ID_IMPORT");
                    var contacts = WaitFor(() => View<ContactListForm>());
                    var names = Rows(contacts, "NameColId");
                    Check(names.SequenceEqual(new[] { "Eva Cruz", "Mary Hall" }), "the phone book's names in order: " + string.Join(", ", names));
                    TapRow(contacts, "NameColId", "Mary Hall");
                    WaitFor(() => View<ContactListForm>() == null ? "closed" : null);
                    CheckSaved(erp, "C00040", "Contact", "Mary Hall", "Contact | Mary Hall");
                    CheckSaved(erp, "C00040", "Phone_No", "+13035550199", "Phone No. | +13035550199");
                    Check(File.ReadAllLines(phoneBook).Length == 2, "the phone book holds Mary Hall and Eva Cruz only");
                    LogoutReturnsToTheLoginForm(erp);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(Resco.Phone.SIM.Sim.PhoneBookVariable, null);
                File.Delete(phoneBook);
            }
        }

        /// <summary>Taps the row of the Customers list and waits for its card to show the row given.</summary>
        static CardForm OpenCustomerCard(string row, string shows)
        {
            var list = WaitFor(() => View<ListForm>());
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle");
            TapRow(list, "FirstLineColId", row);
            var card = WaitFor(() => View<CardForm>());
            WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains(shows) ? "shown" : null);
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle");
            return card;
        }

        static void CloseCard(CardForm card)
        {
            Click(OnUi(() => Field<Resco.UIElements.UIElement>(Find<AldeLin.Controls.HeaderControl>(card), "_CloseButton")));
            WaitFor(() => card.Visible && !card.IsDisposed ? null : "closed");
        }

        /// <summary>The card toolbar's Import/Export, then its menu's item of the id (posted: an error box holds the click).</summary>
        static void ImportExport(CardForm card, string id)
        {
            var button = ToolbarButton(card, Strings.MENU_IMPORT_EXPORT);
            Check(button != null, "the card offers Import/Export");
            // the menu of the last choice has gone (its choice's error box holds it until answered)
            WaitFor(() => OnUi(() => Application.OpenForms.OfType<ModalMenu>().Any(m => m.Visible)) ? null : "gone");
            // a click while the card still redraws after its last work is lost: the user clicks again
            var menu = ClickUntilShown(() => Click(button), () => Application.OpenForms.OfType<ModalMenu>().FirstOrDefault(m => m.Visible
                && Find<AdvancedList>(m).DataRows.Cast<Row>().Any(r => ((MNMenuItem)r.Tag).Id == id)));
            _MainForm.BeginInvoke(new Action(() =>
            {
                Find<AdvancedList>(menu).DataRows.Cast<Row>().First(r => ((MNMenuItem)r.Tag).Id == id).Selected = true;
                menu.PressMenuItem();
            }));
        }
    }
}
