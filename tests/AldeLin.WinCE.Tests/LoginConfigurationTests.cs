using System;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils.CustomMessageBox;
using AldeLin.Utils.ModalMenu;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The login configurations job, after the list job: the user logs out, opens About from the login
        // window's header menu, renames the configuration (the list and the login form show the new name), copies it
        // to a second one, deletes the copy after its question, and the name checks refuse an empty and a taken name.
        static void LoginConfigurationsAreEditedCopiedAndDeleted()
        {
            // the logout job before this one left the login form; its header's menu button lists About
            ChooseFromMenu(WaitFor(() => View<LoginForm>()), "MENU_ABOUT");
            AboutShowsTheVersionAndCloses();

            EditConfiguration("ERP stand-in");
            OnUi(() => Type(_Config, "_txtName", "ERP renamed"));
            Save();
            var login = WaitFor(() => View<LoginConfigurationListForm>() == null ? View<LoginForm>() : null);
            Check(OnUi(() => login.LoginConfiguration.ConfigurationName) == "ERP renamed", "the login form shows the new name");
            Check(LoginConfigurationManager.Instance.Get("ERP stand-in") == null && LoginConfigurationManager.Instance.Get("ERP renamed") != null, "the configuration is stored under its new name");

            // a copy keeps the server and drops the name and the credentials
            EditConfiguration("ERP renamed");
            ChooseAction(Strings.COPY_BUTTON_TEXT);
            Check(OnUi(() => Field<UITextBox>(_Config, "_txtName").Text) == "" && OnUi(() => Field<UITextBox>(_Config, "_txtServer").Text).StartsWith("127.0.0.1:"), "the copy shows the copied server with no name");
            OnUi(() =>
            {
                Type(_Config, "_txtName", "ERP copy");
                Type(_Config, "_txtUserName", "ADMIN");
                Type(_Config, "_txtPassword", "Admin#2026");
            });
            Save();
            WaitFor(() => View<LoginConfigurationListForm>() == null ? View<LoginForm>() : null);
            Check(OnUi(() => login.LoginConfiguration.ConfigurationName) == "ERP copy", "the copy is chosen");
            Check(LoginConfigurationManager.Instance.Get("ERP copy").Server == LoginConfigurationManager.Instance.Get("ERP renamed").Server, "the copy has the server of the original");

            // the copy is deleted after its question; the list keeps the original
            EditConfiguration("ERP copy");
            // the editor's Help opens the login help
            Click(Field<UIElement>(_Config, "_btnHelp"));
            var help = WaitFor(() => View<AldeLin.Help.HelpLoginForm>());
            MenuCommand(help, "Close");
            WaitFor(() => View<AldeLin.Help.HelpLoginForm>() == null ? "closed" : null);
            ChooseAction(Strings.MENU_BLOB_DELETE);
            Answer(Strings.DELETE_QUESTION, Strings.YES_BUTTON_TEXT);
            var names = Rows(WaitFor(() => View<LoginConfigurationForm>() == null ? View<LoginConfigurationListForm>() : null), "SavedConfigColId");
            Check(!names.Contains("ERP copy") && names.Contains("ERP renamed"), "the list no longer shows the copy: " + string.Join(", ", names));
            Check(LoginConfigurationManager.Instance.Get("ERP copy") == null, "the copy is no longer stored");

            // the name checks: an empty name, then a name that differs from a stored one only in case
            Click(Field<UIElement>(View<LoginConfigurationListForm>(), "_NewButton"));
            _Config = WaitFor(() => View<LoginConfigurationForm>());
            // the check's error is a modal box: the save returns once it is answered
            OnUi(() => Type(_Config, "_txtName", " "));
            _MainForm.BeginInvoke(new Action(Save));
            Answer(Strings.ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME, null);
            OnUi(() => Type(_Config, "_txtName", "erp RENAMED"));
            _MainForm.BeginInvoke(new Action(Save));
            Answer(Strings.ERROR_NEW_LOGIN_CONFIG_ALREADY_EXISTS, null);
            OnUi(() => _Config.FindForm().Menu.MenuItems[1].PerformClick());
            WaitFor(() => View<LoginConfigurationForm>() == null ? "cancelled" : null);
        }

        /// <summary>
        /// The close button of the card, of the list and of the home page: the last one asks whether to log out, and
        /// the login form shows again.
        /// <summary>The login form's configuration button, then the edit button of the configuration's row.</summary>
        static void EditConfiguration(string name)
        {
            Click(Field<UIElement>(View<LoginForm>(), "_btnShowLoginConfigs"));
            var list = WaitFor(() => View<LoginConfigurationListForm>());
            Rows(list, "SavedConfigColId");
            CheckDrawn(OnUi(() => ((ButtonCell)Find<AdvancedList>(list).DataRows.Cast<Row>().First(r => (string)r["SavedConfigColId"] == name).Template.CellTemplates[1]).ImageDefault), "the row's edit button");
            TapCell(Find<AdvancedList>(list), r => (string)r["SavedConfigColId"] == name, 1);
            _Config = WaitFor(() => View<LoginConfigurationForm>());
            Check(OnUi(() => Field<UITextBox>(_Config, "_txtName").Text) == name, "the editor shows " + name);
        }

        /// <summary>The editor's actions button, then the item of its menu.</summary>
        static void ChooseAction(string item)
        {
            Click(Field<UIElement>(_Config, "_btnCopy"));
            ChooseMenuItemThatMayAsk(item);
        }

        static void ChooseMenuItemThatMayAsk(string title)
        {
            var menu = WaitFor(() => Application.OpenForms.OfType<ModalMenu>().FirstOrDefault(m => m.Visible));
            // the item may ask a question in a modal box: the tap returns once it is answered
            _MainForm.BeginInvoke(new Action(() => TapCell(Find<AdvancedList>(menu), r => ((AldeLin.MNMenuItem)r.Tag).Title == title, 0)));
            WaitFor(() => Application.OpenForms.OfType<ModalMenu>().Any(m => m.Visible) && !Application.OpenForms.OfType<MessageBoxForm>().Any() ? null : "chosen", boxAwaited: true);
        }

        /// <summary>Waits for the box that shows the text and presses its button of that text (its only one when null).</summary>
        static void Answer(string text, string button)
        {
            var box = WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            string shown = BoxText(box);
            Check(shown.Contains(text.Replace("\n", " ")), "the box shows " + text + ": " + shown);
            var buttons = OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(box).Children.OfType<UIButton>().ToList());
            Click(button == null ? buttons.Single() : buttons.Single(b => OnUi(() => b.Text) == button));
            WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(box) ? null : "answered", boxAwaited: true);
        }

        /// <summary>Mouse down and up in the middle of a cell of the first row that matches, scrolled into view.</summary>
        static void TapCell(AdvancedList list, Func<Row, bool> match, int cell)
        {
            OnUi(() =>
            {
                int index = list.DataRows.Cast<Row>().ToList().FindIndex(r => match(r));
                Check(index >= 0, "the list has the row");
                list.EnsureVisible(index);
                var bounds = list.GetCellBounds(index, cell);
                TapCell(list, index, cell, Math.Min(bounds.Width, list.ClientSize.Width - bounds.X) / 2);
            });
        }
    }
}
