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
        // The pages' menus: the home page's main menu opens About, which shows the version and closes; a list's
        // menu opens About this page and Help, which close, and adds the list to the favourites: it shows on the home
        // menu, opens the list again with its filter and is removed from the list's menu.
        static void MenusOpenAboutHelpAndFavourites()
        {
            var home = BackToTheOnlineHome();
            ChooseFromMenu(home, "MENU_ABOUT");
            AboutShowsTheVersionAndCloses();

            TapRow(home, "TitleColId", "Customers");
            var list = WaitFor(() => View<ListForm>());
            Rows(list, "FirstLineColId");
            // a header whose buttons are shown shows only the status icons that its flags set (here none)
            OnUi(() =>
            {
                using (var header = new HeaderControl { IsButtonsVisible = true })
                    Check(new[] { "_OfflineImage", "_BackgroundSyncInprogressImage", "_BackgroundSyncErrorImage", "_BackgroundSyncWarningImage" }
                        .All(icon => !Field<UIElement>(header, icon).Visible), "the header shows no offline or sync icon that is not set");
            });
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

            // the list, filtered to the city (the Filter button offers the saved filter, so: Edit filter), added to the
            // favourites under its name becomes the favourite (its filter fixed) and shows in the home menu's group
            ClickToolbar(list, "FILTER");
            ChooseMenuItem("Edit filter");
            SetFilter("City", "chi");
            RowsWhen(list, r => r.Count < 5);
            OpenMenu(list);
            ChooseMenuItem("Add to favorites");
            var name = WaitFor(() => OnUi(() => Application.OpenForms.OfType<Form>().LastOrDefault(f => f.Menu != null && f.Menu.MenuItems.Cast<MenuItem>().Any(m => m.Text == "OK"))));
            OnUi(() => name.BeginInvoke(new Action(() => name.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == "OK").PerformClick())));
            WaitFor(() => OnUi(() => Application.OpenForms.OfType<Form>().Contains(name)) ? null : "named");
            Click(OnUi(() => Field<UIElement>(Find<HeaderControl>(list), "_CloseButton")));
            WaitFor(() => View<ListForm>() == null ? "closed" : null);
            var titles = WaitFor(() => { var t = Rows(home, "TitleColId"); return t.Count > 1 && t[0] == "FAVORITES" ? t : null; });
            Console.WriteLine("  home rows: " + string.Join(" | ", titles));
            Check(titles[1] == "Customers", "the favourite shows under its group");

            // the favourite opens the filtered list from the home window; Remove from favorites closes it and takes it off
            TapRow(home, "TitleColId", "Customers");
            list = WaitFor(() => View<ListForm>());
            var rows = RowsWhen(list, r => r.Count > 0);
            Console.WriteLine("  favourite's rows: " + string.Join(" / ", rows));
            Check(rows.SequenceEqual(new[] { "C00020 Trey Research | Chicago" }), "the favourite opens with its filter");
            OpenMenu(list);
            ChooseMenuItem("Remove from favorites");
            WaitFor(() => View<ListForm>() == null ? "closed" : null);
            titles = WaitFor(() => { var t = Rows(home, "TitleColId"); return t[0] != "FAVORITES" ? t : null; });
            Console.WriteLine("  home rows: " + string.Join(" | ", titles));
        }

        // The home page's close asks to log out; the login form shows again and the ERP stand-in is told.
        static void LogoutReturnsToTheLoginForm(ErpStandIn erp)
        {
            CloseThePagesAndLogOut();
            WaitFor(() => View<LoginForm>(), 60);
            WaitFor(() => { lock (erp.Log) return erp.Log.Any(l => l.Contains(" Logout ")) ? "told" : null; }, 60);
            // the home window closes with the session: the login window shows alone
            WaitFor(() => View<HomeForm>() == null ? "closed" : null, 10);
        }

        /// <summary>The open pages closed down to the home page, online; the home's close, answered: log out.</summary>
        static void CloseThePagesAndLogOut()
        {
            BackToTheOnlineHome();
            LogOutFromTheHome();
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
                // as a user, once the going online has ended (the state shows online before its work ends)
                WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);
            }
            return home;
        }

        /// <summary>The About window opened from a menu shows the version and closes.</summary>
        static void AboutShowsTheVersionAndCloses()
        {
            var about = WaitFor(() => View<AboutForm>());
            Check(OnUi(() => Field<Control>(about, "_AppVersionLabel").Text) == MNPlatform.Inst.Version, "About shows the version");
            MenuCommand(about, "Close");
            WaitFor(() => View<AboutForm>() == null ? "closed" : null);
        }

        static void OpenMenu(Control page)
        {
            var button = OnUi(() => Field<UIButton>(Find<HeaderControl>(page), "_ImageMenuButton"));
            CheckDrawn(button.BackgroundImage, "the header's menu button");
            Click(button);
        }
    }
}
