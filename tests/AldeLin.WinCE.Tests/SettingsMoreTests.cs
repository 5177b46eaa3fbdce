using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AldeLin.Home;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils.CustomMessageBox;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The server's theme: the configuration sends a page background colour; after the next login the windows
        // drawn from then on that the code gives it (the login window, the Help's tabs) show it.
        static void TheServersColoursShow(ErpStandIn erp)
        {
            // the job before left the program logged in (offline): the user logs out
            int loggedOut = erp.Log.Count;
            LogOut(erp, loggedOut);
            var login = WaitFor(() => View<LoginForm>());
            var colour = System.Drawing.Color.FromArgb(255, 250, 205);
            Check(OnUi(() => login.BackColor.ToArgb()) != colour.ToArgb(), "the login form has another background at first");
            erp.Restart(data =>
            {
                string config = Path.Combine(data, "config.xml");
                var doc = XDocument.Load(config);
                XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
                doc.Root.Element(ns + "InitConfig").Element(ns + "Logos").AddAfterSelf(new XElement(ns + "Colors",
                    new XElement(ns + "Color", new XElement(ns + "ColorArea", "PageBackground"),
                        new XElement(ns + "ColorRed", colour.R), new XElement(ns + "ColorGreen", colour.G), new XElement(ns + "ColorBlue", colour.B))));
                doc.Save(config);
            });

            // the configuration of the first login is chosen
            Click(Field<UIElement>(login, "_btnShowLoginConfigs"));
            TapRow(WaitFor(() => View<LoginConfigurationListForm>()), "SavedConfigColId", "ERP renamed");
            WaitFor(() => View<LoginConfigurationListForm>() == null ? "chosen" : null);
            Check(OnUi(() => login.LoginConfiguration.ConfigurationName) == "ERP renamed", "the configuration is chosen");
            int logged = erp.Log.Count;
            Click(Field<UIElement>(login, "_btnLogin"));
            var home = WaitForTheLogin(erp, logged);
            Console.WriteLine("  home rows: " + string.Join(" | ", Rows(home, "TitleColId")));
            // the list's Help shows its tabs (here the second, not chosen) in the colour on the screen (the settings' tab pages
            // have their own colour)
            TapRow(home, "TitleColId", "Customers");
            OpenMenu(WaitFor(() => View<AldeLin.List.ListForm>()));
            ChooseMenuItem("Attention");
            ChooseMenuItem("Help");
            var help = WaitFor(() => View<AldeLin.Help.HelpForm>());
            var tab = OnUi(() => { var t = Find<Resco.Controls.CommonControls.TabControl>(help); return t.PointToScreen(new System.Drawing.Point(t.ClientSize.Width / 2, t.ClientSize.Height - 3)); });
            Check(OnUi(() => Screen.PrimaryScreen.Bounds.Contains(tab)), "the Help's tabs are on the screen: " + tab);
            var shown = OnUi(() => ScreenPixel(tab));
            for (var watch = Stopwatch.StartNew(); shown.ToArgb() != colour.ToArgb() && watch.Elapsed.TotalSeconds < 10; shown = OnUi(() => ScreenPixel(tab)))
                Thread.Sleep(200);
            Check(shown.ToArgb() == colour.ToArgb(), "the Help's tabs show the server's colour on the screen: " + shown);
            MenuCommand(help, "Close");
            WaitFor(() => View<AldeLin.Help.HelpForm>() == null ? "closed" : null);
        }

        /// <summary>The colour the screen shows at the point.</summary>
        static System.Drawing.Color ScreenPixel(System.Drawing.Point point)
        {
            using (var shot = new System.Drawing.Bitmap(1, 1))
            {
                using (var g = System.Drawing.Graphics.FromImage(shot))
                    g.CopyFromScreen(point, System.Drawing.Point.Empty, new System.Drawing.Size(1, 1));
                return shot.GetPixel(0, 0);
            }
        }

        // The app lock: a configuration that does not remember its password asks for it on the lock screen at the login
        // (a wrong one shows the server's refusal); the home's menu then locks the app and the password unlocks it.
        static void TheLockAsksForThePassword(ErpStandIn erp)
        {
            LogOut(erp, erp.Log.Count);
            EditConfiguration("ERP renamed");
            OnUi(() => Field<UICheckBox>(_Config, "_chkRememberPassword").Checked = false);
            _MainForm.BeginInvoke(new Action(Save));
            Answer("The login parameters have changed", Strings.YES_BUTTON_TEXT);
            var login = WaitFor(() => View<LoginConfigurationListForm>() == null && View<LoginConfigurationForm>() == null ? View<LoginForm>() : null);
            Check(!LoginConfigurationManager.Instance.Get("ERP renamed").SavePassword, "the password is not remembered");
            Click(Field<UIElement>(login, "_btnLogin"));
            Unlock("wrong");
            Answer(Strings.ERROR_LOGIN_AUTHENTICATION, null);
            int logged = erp.Log.Count;
            Unlock("Admin#2026");
            var home = WaitForTheLogin(erp, logged);

            ChooseFromMenu(home, "MENU_LOCK");
            Unlock("Admin#2026");
            WaitFor(() => View<AldeLin.Lock.LockForm>() == null ? View<HomeForm>() : null);
        }

        /// <summary>The home page's close, and the stand-in told of the logout since the log's given line.</summary>
        static void LogOut(ErpStandIn erp, int logged)
        {
            LogoutReturnsToTheLoginForm(erp);
            WaitFor(() => { lock (erp.Log) return erp.Log.Skip(logged).Any(l => l.Contains(" Logout ")) ? "told" : null; }, 60);
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "done", 60);
        }

        /// <summary>
        /// Waits for a later login to download the configuration and show the home pages; its questions (the offline
        /// data's refresh: the configuration is downloaded again; the licence warning) are answered yes/OK, the PIN offer No.
        /// </summary>
        static HomeForm WaitForTheLogin(ErpStandIn erp, int logged)
        {
            HomeForm home;
            var watch = Stopwatch.StartNew();
            while ((!LoggedIn(erp, logged) || PinOfferPending()) && watch.Elapsed.TotalSeconds < 120)
            {
                var question = OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
                if (question != null)
                {
                    string text = BoxText(question);
                    Console.WriteLine("  asked: " + text);
                    var buttons = OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(question).Children.OfType<UIButton>().ToList());
                    // the PIN offer (of a configuration's first login, or after its login parameters changed) is answered No
                    Click(text.StartsWith("Do you want to set a PIN?") ? buttons.Last() : buttons.First());
                    WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(question) ? null : "answered", boxAwaited: true);
                }
                Thread.Sleep(200);
            }
            // the login's start-up actions run one after another, each its own work, the next started when the last one's
            // end reaches the UI thread: they have ended when no work runs for a second
            for (var idle = Stopwatch.StartNew(); idle.Elapsed.TotalSeconds < 1 && watch.Elapsed.TotalSeconds < 120; Thread.Sleep(50))
                if (AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress)
                    idle.Restart();
            Check((home = View<HomeForm>()) != null, "the home pages show");
            return home;
        }

        /// <summary>Types the password on the lock screen and chooses Unlock in its menu.</summary>
        static void Unlock(string password)
        {
            var lockForm = WaitFor(() => View<AldeLin.Lock.LockForm>());
            OnUi(() => Field<UITextBox>(lockForm, "_Password").Text = password);
            // the check's error is a modal box: the menu's click returns once it is answered
            _MainForm.BeginInvoke(new Action(() => lockForm.FindForm().Menu.MenuItems[0].PerformClick()));
        }

        /// <summary>The configuration downloaded since the log's given line, the home pages shown and the login's work done.</summary>
        /// <summary>The login settings' PIN offer (made once, after the home shows) is still to come or unanswered.</summary>
        static bool PinOfferPending()
        {
            var session = AldeLin.SessionManager.Instance;
            return session != null && session.GeneralSetting.IsPINLoginAllowed && !session.SettingsByLogin.LoadSettingBool(AldeLin.Constants.PIN_SET_VIEW_SHOWN)
                || OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().Any(f => BoxText(f).StartsWith("Do you want to set a PIN?")));
        }

        static bool LoggedIn(ErpStandIn erp, int logged)
        {
            lock (erp.Log)
                if (!erp.Log.Skip(logged).Any(l => l.Contains(" InitializeConfiguration")))
                    return false;
            return View<HomeForm>() != null && !AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress;
        }
    }
}
