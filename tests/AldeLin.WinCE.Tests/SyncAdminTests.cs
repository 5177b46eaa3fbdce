using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Synchronization;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // For the administrator (OfflineAdminEnabled in the stand-in's configuration, read at the login): the
        // synchronisation form's toolbar adds Synchronize state for administrator and, under its More button, Upload
        // for administrator. An offline edit uploaded for the administrator is an entry of the ERP's
        // AldeLinOfflineModification; Synchronize checks it out while it replays the edit and marks it synchronised.
        static void AChangeIsUploadedForTheAdministrator(ErpStandIn erp)
        {
            // the jobs before left the stand-in's configuration logged in: the user logs out and in again
            LogInAgain(erp, () => ChangeGeneralSetting(erp.Data, "OfflineAdminEnabled", "true"));
            var home = WaitFor(() => View<HomeForm>());
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);

            var sync = EditTheDeskOfflineAndSynchronize(erp, home, "Athens Desk, walnut");
            CheckDrawn(ToolbarButton(sync, "").Image, "the toolbar's more button (it has no title)");
            ClickToolbar(sync, "MENU_ID_MORE");
            ChooseFromTheOpenMenu("BUTTON_ID_UPLOAD_FOR_ADMIN");
            Answer("The upload has finished", true);
            var entry = Modification(erp, "Items: 1896-S");
            Check(entry != null && (string)entry.Element("Status") == "NotSynchronizedServer" && entry.Descendants("New_Value").Single().Value == "Athens Desk, walnut",
                "the administrator's entry holds the edit: " + entry);
            // the state for the administrator: the device reads its entries' states back from the ERP
            int before = erp.Log.Count;
            ClickToolbar(sync, "BUTTON_ID_SYNC_STATUS");
            WaitFor(() => { lock (erp.Log) return erp.Log.Skip(before).Any(l => l.Contains("AldeLinOfflineModification ReadMultiple")) ? "read" : null; });
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);

            before = erp.Log.Count;
            ClickToolbar(sync, "BUTTON_ID_SYNC");
            Answer("Synchronization finished successfully", false);
            Check((string)ErpRecord(erp, "Item", "1896-S").Element("Description") == "Athens Desk, walnut", "the ERP holds the edit");
            lock (erp.Log)
                Check(erp.Log.Skip(before).Count(l => l.Contains("CheckoutChangeLogItem")) == 2, "the entry is checked out and in: " + string.Join(" / ", erp.Log.Skip(before)));
            entry = Modification(erp, "Items: 1896-S");
            Check((string)entry.Element("Status") == "SynchronizedServer" && (string)entry.Element("Checked_Out") == "false", "the entry is synchronised: " + entry);
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(View<SynchronizationForm>()), "_CloseButton")));
            WaitFor(() => View<SynchronizationForm>() == null ? View<HomeForm>() : null);
        }

        // Background synchronisation (BackgroundSynchronization On, every minute, in the stand-in's configuration, read
        // at the login): an offline edit reaches the ERP on the synchroniser's timer, without a click.
        static void AnOfflineChangeIsSynchronisedInTheBackground(ErpStandIn erp)
        {
            LogInAgain(erp, () =>
            {
                ChangeGeneralSetting(erp.Data, "OfflineAdminEnabled", "false");
                ChangeGeneralSetting(erp.Data, "BackgroundSynchronization", "On", "BackgroundSynchronizationFreqMin", "1");
            });
            var home = WaitFor(() => View<HomeForm>());
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);
            GoOfflineAndOpenTheItems(home);
            EditField(OpenItemCard("1896-S " + (string)ErpRecord(erp, "Item", "1896-S").Element("Description")), "Description", "Athens Desk, teak");
            Check((string)ErpRecord(erp, "Item", "1896-S").Element("Description") != "Athens Desk, teak", "the edit waits in the change log");
            // the timer runs a minute after the login
            WaitFor(() => (string)ErpRecord(erp, "Item", "1896-S").Element("Description") == "Athens Desk, teak" ? "synchronised" : null, 150);
        }

        /// <summary>
        /// Goes offline from the home page (if it is online) and opens Items; edits the description of item 1896-S and
        /// opens the synchronisation form, which lists the edit.
        /// </summary>
        static SynchronizationForm EditTheDeskOfflineAndSynchronize(ErpStandIn erp, HomeForm home, string description)
        {
            GoOfflineAndOpenTheItems(home);
            EditField(OpenItemCard("1896-S " + (string)ErpRecord(erp, "Item", "1896-S").Element("Description")), "Description", description);
            var list = View<ListForm>();
            WaitFor(() => Find<AdvancedList>(list).DataRows.Cast<Row>().Any(r => (string)r["FirstLineColId"] == "1896-S " + description) ? "saved" : null);
            ChooseFromMenu(View<CardForm>(), "MENU_SYNC");
            var sync = WaitFor(() => View<SynchronizationForm>());
            var pending = Rows(sync, "FirstLineColId", "SecondLineColId");
            Console.WriteLine("  pending: " + string.Join(" / ", pending));
            Check(pending.Any(r => r.StartsWith("Items: 1896-S " + description)), "the edit is pending");
            return sync;
        }

        static void GoOfflineAndOpenTheItems(HomeForm home)
        {
            if (!ConnectionStateManager.Inst.IsOfflineDisplayedState)
            {
                ChooseFromMenu(home, "MENU_GO_OFFLINE");
                Answer("refresh the offline data", false);
                WaitFor(() => ConnectionStateManager.Inst.IsOfflineDisplayedState ? "offline" : null, 60);
            }
            WaitFor(() => { var t = Rows(home, "TitleColId"); return t.Contains("Items") ? t : null; }, 60);
            TapRow(home, "TitleColId", "Items");
        }

        /// <summary>Chooses the item of the id on the menu the click before opened.</summary>
        static void ChooseFromTheOpenMenu(string id)
        {
            var menu = WaitFor(() => Application.OpenForms.OfType<ModalMenu>().FirstOrDefault(m => m.Visible
                && Find<AdvancedList>(m).DataRows.Cast<Row>().Any(r => ((MNMenuItem)r.Tag).Id == id)));
            OnUi(() =>
            {
                Find<AdvancedList>(menu).DataRows.Cast<Row>().First(r => ((MNMenuItem)r.Tag).Id == id).Selected = true;
                menu.PressMenuItem();
            });
        }

        /// <summary>The administrator's entry on the ERP (its header line) of the change whose first line starts so, or null.</summary>
        static XElement Modification(ErpStandIn erp, string firstLine)
        {
            return XDocument.Load(Path.Combine(erp.Data, "tables", "AldeLinOfflineModification.xml")).Root.Elements("Record")
                .LastOrDefault(r => ((string)r.Element("Client_First_Line") ?? "").StartsWith(firstLine));
        }

        /// <summary>
        /// Sets the general setting of the configuration in the stand-in's data folder and adds the settings that follow
        /// it, given as name and value. The configuration also gets the classic design's skin: a configuration without a
        /// skin leaves the program the skin it has (the modern design of the job before).
        /// </summary>
        static void ChangeGeneralSetting(string data, string name, string value, params string[] added)
        {
            string config = Path.Combine(data, "config.xml");
            var doc = XDocument.Load(config);
            var setting = doc.Root.Descendants().First(e => e.Name.LocalName == name);
            setting.Value = value;
            for (int i = added.Length - 2; i >= 0; i -= 2)
                setting.AddAfterSelf(new XElement(setting.Name.Namespace + added[i], added[i + 1]));
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            if (doc.Root.Element(ns + "InitConfig").Element(ns + "Skin") == null)
            {
                var skin = XDocument.Load(Path.Combine(data, "skins", "ModernDesign.xml")).Root;
                skin.Element(ns + "ModernDesign").Value = "false";
                doc.Root.Element(ns + "InitConfig").Add(skin);
            }
            doc.Save(config);
        }
    }
}
