using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.Login;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // Import, after the login configurations job: the configurations list's Import button opens the system's
        // file dialog; the configuration file chosen there opens in the editor, which saves it as a new configuration.
        static void AConfigurationFileIsImported()
        {
            WaitFor(() => View<LoginForm>());
            var xml = new ImportedLoginConfigurationsXml();
            xml.LoginConfiguration.Add(new LoginConfiguration(LoginConfigurationManager.Instance.Get("ERP renamed")) { ConfigurationName = "ERP imported", Password = "" });
            string file = Path.Combine(Path.GetTempPath(), "erp-imported-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml.ReadAsString());

            Click(Field<UIElement>(View<LoginForm>(), "_btnShowLoginConfigs"));
            var list = WaitFor(() => View<LoginConfigurationListForm>());
            // the file dialog is modal: the click returns when it closes
            _MainForm.BeginInvoke(new Action(() => Click(Field<UIElement>(list, "_ImportButton"))));
            var dialog = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => FindAll<ComboBox>(f).Any(c => c.DropDownStyle == ComboBoxStyle.DropDown)));
            OnUi(() =>
            {
                FindAll<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                FindAll<Button>(dialog).First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });

            _Config = WaitFor(() => View<LoginConfigurationForm>());
            Check(OnUi(() => Field<UITextBox>(_Config, "_txtName").Text) == "ERP imported", "the editor shows the imported configuration");
            OnUi(() => Type(_Config, "_txtPassword", "Admin#2026"));
            Save();
            WaitFor(() => View<LoginConfigurationListForm>() == null ? View<LoginForm>() : null);
            Check(LoginConfigurationManager.Instance.Get("ERP imported").Server == LoginConfigurationManager.Instance.Get("ERP renamed").Server, "the imported configuration is stored with the file's server");
        }

        // The last mode, after the import: the imported configuration logs in, the user goes offline and logs out;
        // the next login starts offline, in the mode the user left.
        static void TheNextLoginStartsInTheLastMode()
        {
            var login = WaitFor(() => View<LoginForm>());
            Click(Field<UIElement>(login, "_btnLogin"));
            Answer("The offline data has to be downloaded", true);
            Answer("The licence check failed", true);
            var home = WaitFor(() => View<HomeForm>(), 120);
            // the configuration's first login offers a PIN for its next logins: No
            Answer("Do you want to set a PIN?", false);
            // the user waits for the home's start-up work (the app takes one background work at a time)
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);
            ChooseFromMenu(home, "MENU_GO_OFFLINE");
            Answer("refresh the offline data", false);
            WaitFor(() => ConnectionStateManager.Inst.IsOfflineDisplayedState ? "offline" : null, 60);
            LogOutFromTheHome();

            // the login window's content fits it: a scroll bar there took a user's first click to scroll
            var shown = View<LoginForm>();
            Check(OnUi(() => !shown.VerticalScroll.Visible && shown.AutoScrollPosition.Y == 0), "the login window shows whole, with no scroll bar");
            Click(Field<UIElement>(shown, "_btnLogin"));
            Answer("refresh the offline data", false);
            home = WaitFor(() => View<HomeForm>(), 120);
            var titles = WaitFor(() => { var t = Rows(home, "TitleColId"); return t.Contains("Items") ? t : null; }, 60);
            Check(ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Offline && !titles.Contains("Customers"), "the home pages are the offline ones: " + string.Join(" | ", titles));
        }

        static System.Collections.Generic.IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (var inner in FindAll<T>(c))
                    yield return inner;
            }
        }
    }
}
