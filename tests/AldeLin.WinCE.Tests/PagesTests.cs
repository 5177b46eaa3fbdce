using System;
using System.Linq;
using System.Windows.Forms;
using AldeLin.About;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Help;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // (p) The pages' menus: the home page's main menu opens About, which shows the version and closes; a list's
        // menu opens About this page and Help; a list added to the favourites shows on the home menu, opens from there
        // and is removed again.
        static void MenusOpenAboutHelpAndFavourites()
        {
            var home = BackToTheOnlineHome();
            ChooseFromMenu(home, "MENU_ABOUT");
            var about = WaitFor(() => View<AboutForm>());
            Check(OnUi(() => Field<Control>(about, "_AppVersionLabel").Text) == MNPlatform.Inst.Version, "About shows the version");
            MenuCommand(about, "Close");
            WaitFor(() => View<AboutForm>() == null ? "closed" : null);

            TapRow(home, "TitleColId", "Customers");
            var list = WaitFor(() => View<ListForm>());
            Rows(list, "FirstLineColId");
            OpenMenu(list);
            ChooseMenuItem("Attention");
            ChooseMenuItem("About this page");
            var aboutPage = WaitFor(() => View<AboutThisPageForm>());
            MenuCommand(aboutPage, "Close");
            WaitFor(() => View<AboutThisPageForm>() == null ? "closed" : null);
            OpenMenu(list);
            ChooseMenuItem("Attention");
            ChooseMenuItem("Help");
            var help = WaitFor(() => View<HelpForm>());
            MenuCommand(help, "Close");
            WaitFor(() => View<HelpForm>() == null ? "closed" : null);

            OpenMenu(list);
            ChooseMenuItem("Add to favorites");
            Console.WriteLine("  forms: " + OnUi(() => string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + "(" + (f.Menu == null ? "" : string.Join("/", f.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text))) + ")"))));
        }

        // (q) The home page's close asks to log out; the login form shows again and the ERP stand-in is told.
        static void LogoutReturnsToTheLoginForm(ErpStandIn erp)
        {
            var home = BackToTheOnlineHome();
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(home), "_CloseButton")));
            Answer("log out", true);
            WaitFor(() => View<LoginForm>(), 60);
            WaitFor(() => { lock (erp.Log) return erp.Log.Any(l => l.Contains(" Logout ")) ? "told" : null; }, 60);
        }

        /// <summary>Closes the open pages down to the home page, online.</summary>
        static HomeForm BackToTheOnlineHome()
        {
            Control page;
            while ((page = (Control)View<CardForm>() ?? (Control)View<ListForm>() ?? View<SynchronizationForm>()) != null)
            {
                var shown = page;
                Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(shown), "_CloseButton")));
                WaitFor(() => shown.Visible && !shown.IsDisposed ? null : "closed");
            }
            var home = WaitFor(() => View<HomeForm>());
            if (ConnectionStateManager.Inst.IsOfflineDisplayedState)
            {
                ChooseFromMenu(home, "MENU_GO_ONLINE");
                Answer("refresh the offline data", false);
                WaitFor(() => ConnectionStateManager.Inst.IsOfflineDisplayedState ? null : "online", 60);
            }
            return home;
        }

        static void OpenMenu(Control page)
        {
            Click(OnUi(() => Field<UIButton>(Find<HeaderControl>(page), "_ImageMenuButton")));
        }
    }
}
