using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.Utils.CustomMessageBox;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using AldeLin.Card;
using AldeLin.List;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The workflow stages of the Visit plan card: it opens on the Contact stage without Next until the
        // stage's mandatory Contact is edited; Next shows the Visits stage's field, Back returns; Next past the last
        // stage restarts at Visits, where Finish ends the workflow and every field shows.
        static void CardWorkflowWalksTheStages(ErpStandIn erp)
        {
            TapRow(BackToTheOnlineHome(), "TitleColId", "Visit planning");
            var list = WaitFor(() => View<ListForm>());
            WaitFor(() => Rows(list, "FirstLineColId").Contains("C00040 Alpine Ski House") ? "listed" : null);
            TapRow(list, "FirstLineColId", "C00040 Alpine Ski House");
            var card = WaitFor(() => View<CardForm>());
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? "shown" : null);
            Check(!Rows(card, "FirstLineColId").Contains("Visits per Month"), "the Contact stage hides Visits per Month");
            Check(ToolbarButton(card, "Next") == null, "no Next before the stage's mandatory field is edited");

            EditText("Contact", "Mary Hall");
            CheckSaved(erp, "C00040", "Contact", "Mary Hall", "Contact | Mary Hall");
            WaitFor(() => ToolbarButton(card, "Next"));

            Click(ToolbarButton(card, "Next"));
            WaitFor(() => Rows(card, "FirstLineColId", "SecondLineColId").Contains("Visits per Month | 3") ? "the Visits stage" : null);
            Check(!Rows(card, "FirstLineColId").Contains("Contact"), "the Visits stage hides Contact");

            Click(ToolbarButton(card, "Back"));
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? "the Contact stage" : null);
            Check(ToolbarButton(card, "Back") == null, "no Back on the first stage");

            Click(ToolbarButton(card, "Next"));
            WaitFor(() => ToolbarButton(card, "Back"));
            Click(ToolbarButton(card, "Next"));
            Click(WaitFor(() => ToolbarButton(card, AldeLin.Resources.Strings.Strings.WORKFLOW_FINISH)));
            WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") && Rows(card, "FirstLineColId").Contains("Visits per Month") ? "every field" : null);
            Check(new[] { "Back", "Next", AldeLin.Resources.Strings.Strings.WORKFLOW_FINISH }.All(t => ToolbarButton(card, t) == null), "the workflow has ended");
        }

        // The server's field-control answer: on the Visit plan card a visits count over the page's rule is kept
        // by the stand-in, whose answer shows the rule's message box; a count the rule allows is saved.
        static void AValueTheServerRefusesShowsItsMessage(ErpStandIn erp)
        {
            EditText("Visits per Month", "25");
            var box = WaitFor(() => OnUi(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().FirstOrDefault()));
            string message = BoxText(box);
            Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().First()));
            WaitFor(() => OnUi(() => Application.OpenForms.OfType<Utils.CustomMessageBox.MessageBoxForm>().Any()) ? null : "answered");
            Check(message == "A customer can be visited at most 20 times a month.", "the box shows the rule's message: " + message);
            WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("Visits per Month | 3") ? "kept" : null);
            Check(ServerValue(erp, "C00040", "Visits_per_Month") == "3", "the refused value is not saved");

            EditText("Visits per Month", "12");
            CheckSaved(erp, "C00040", "Visits_per_Month", "12", "Visits per Month | 12");
        }

        // The modern design (a second stand-in whose configuration has a skin that says so): the card's page menu
        // offers the view settings under Settings: Show/hide fields takes an unchecked field off the card, and Show
        // navigation puts the navigation panel on it, whose next and previous buttons open the list's next and
        // previous records.
        static void CardViewSettingsInTheModernDesign()
        {
            using (var erp = ErpStandIn.Start(data =>
            {
                string config = System.IO.Path.Combine(data, "config.xml");
                var doc = XDocument.Load(config);
                // the skin the stand-in's data ships for the modern design, in the configuration's answer
                XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
                doc.Root.Element(ns + "InitConfig").Add(XDocument.Load(System.IO.Path.Combine(data, "skins", "ModernDesign.xml")).Root);
                doc.Save(config);
            }))
            {
                LogInToANewConfiguration("Modern", erp);
                Check(ThemeManager.Instance.IsModernDesign, "the configuration's skin says modern design");
                var online = BackToTheOnlineHome();
                TapRow(online, "TitleColId", "Customers");
                var list = WaitFor(() => View<ListForm>());
                TapRow(list, "FirstLineColId", "C00040 Alpine Ski House");
                var card = WaitFor(() => View<CardForm>());
                WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? "shown" : null);
                ChooseViewSetting(card, "MENU_ID_SHOW_HIDE_FIELDS");
                var dialog = WaitFor(() => Editor());
                TapRow(dialog, "FirstLineColId", "Contact");
                Ok(dialog);
                WaitFor(() => Rows(card, "FirstLineColId").Contains("Contact") ? null : "hidden");
                Check(Rows(card, "FirstLineColId").Contains("Opening Time"), "the other fields stay");

                ChooseViewSetting(card, "MENU_ID_NAVIGATION_PANEL");
                Click(WaitFor(() => NavigationButton(card, "NAV_PANEL_BUTTON_ID_NEXT")));
                WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("No. | C00050") ? "next" : null);
                WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle");
                Click(WaitFor(() => NavigationButton(View<CardForm>(), "NAV_PANEL_BUTTON_ID_PREV")));
                WaitFor(() => Rows(View<CardForm>(), "FirstLineColId", "SecondLineColId").Contains("No. | C00040") ? "previous" : null);
                Check(!Rows(View<CardForm>(), "FirstLineColId").Contains("Contact"), "the hidden field stays hidden on the next card");
            }
        }

        /// <summary>
        /// From the page the jobs before left (logged in or at the login form), logs out, adds a configuration of the
        /// name for the stand-in and logs in with it, answering the login's questions until the home page's work ends.
        /// </summary>
        static void LogInToANewConfiguration(string name, ErpStandIn erp)
        {
            // the jobs before this one left the home page offline: the user goes online (a login starts in the
            // mode the last one left) and logs out
            if (View<HomeForm>() != null)
                CloseThePagesAndLogOut();
            // the configurations button of the login form, tapped again (as a user would) while the logout's
            // work keeps the form from answering
            LoginConfigurationListForm configs = null;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while ((configs = View<LoginConfigurationListForm>()) == null && watch.Elapsed.TotalSeconds < 60)
            {
                var loginForm = View<LoginForm>();
                if (loginForm != null && !AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress)
                    Click(Field<UIElement>(loginForm, "_btnShowLoginConfigs"));
                Thread.Sleep(2000);
            }
            Check(configs != null, "the login form's configurations button opens the list");
            Click(Field<UIElement>(configs, "_NewButton"));
            _Config = WaitFor(() => View<LoginConfigurationForm>());
            OnUi(() =>
            {
                Type(_Config, "_txtName", name);
                Type(_Config, "_txtUserName", "ADMIN");
                Type(_Config, "_txtPassword", "Admin#2026");
                Type(_Config, "_txtDomain", "");
                Field<UICheckBox>(_Config, "_chkSSL").Checked = false;
                Type(_Config, "_txtServer", "127.0.0.1:" + erp.Port);
                Type(_Config, "_txtInstance", "ERP");
                Type(_Config, "_txtTenant", "");
                Type(_Config, "_txtCompany", "ACME");
            });
            Save();
            var login = WaitFor(() => View<LoginConfigurationForm>() == null && View<LoginConfigurationListForm>() == null ? View<LoginForm>() : null);
            Click(Field<UIElement>(login, "_btnLogin"));
            // yes to the offline data download, OK to the licence warning, no to the PIN offer, until the home page's work has ended
            watch.Restart();
            while (watch.Elapsed.TotalSeconds < 120)
            {
                var question = OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
                if (question != null)
                {
                    var buttons = OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(question).Children.OfType<UIButton>().ToList());
                    // No to the PIN the configuration's first login offers
                    Click(BoxText(question).StartsWith("Do you want to set a PIN?") ? buttons.Last() : buttons.First());
                    WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(question) ? null : "answered", boxAwaited: true);
                }
                else if (LoggedIn(erp, 0) && !PinOfferPending())
                    break;
                Thread.Sleep(500);
            }
        }

        /// <summary>The card's page menu (its header's menu button), Settings, then the view setting of the id.</summary>
        static void ChooseViewSetting(CardForm card, string id)
        {
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle");
            Click(OnUi(() => Field<UIButton>(Find<HeaderControl>(card), "_ImageMenuButton")));
            foreach (var item in new[] { "Settings", id })
                ChooseFromTheOpenMenu(item);
        }

        /// <summary>The button of the card's navigation panel with the id, once the panel shows.</summary>
        static UIButton NavigationButton(CardForm card, string id)
        {
            return OnUi(() =>
            {
                var toolbar = Field<CustomToolbar>(card, "_NavToolbar");
                return toolbar.Visible ? Descendants(Find<Resco.UIElements.Controls.UIElementPanelControl>(toolbar).Children).OfType<UIButton>()
                    .FirstOrDefault(b => b.Tag is MNMenuItem && ((MNMenuItem)b.Tag).Id == id) : null;
            });
        }
    }
}
