using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AldeLin.Barcode;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Settings;
using AldeLin.Utils.CustomMessageBox;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The scanner settings: Character mode chosen in the app settings and configured from the test barcodes that
        // a keyboard-wedge scanner types into the configuration form (its prefix "$", its postfix Enter, and the y/z
        // swap of a German keyboard); the scanner then reads a code typed on Item Scan and opens its item. After the
        // login configurations job (the login form shows), the user logs in again.
        static void TheCharacterModeScannerIsConfiguredAndReads()
        {
            LogInAgain();
            // the next login after the logout job shows one home window
            Check(OnUi(() => Application.OpenForms.Cast<Form>().Count(f => Find<HomeForm>(f) != null)) == 1, "one home window shows");
            TapRow(View<HomeForm>(), "TitleColId", "Item Scan");
            var list = WaitFor(() => Newest<ListForm>());
            Showing<ListForm>("1900-S Paris Guest Chair, black", "FirstLineColId");

            ChooseFromMenu(list, "SETTINGS");
            var settings = WaitFor(() => View<SettingForm>());
            // the barcode tab, its Character mode, Configure...
            TapTab(settings, "Barcode");
            Check(OnUi(() => Field<UIRadioButton>(settings, "_BarcodeScannerModeRadioButton1").Text) == Strings.SETTINGS_BARCODE_SCANNER_MODE_CHARACTER_MODE, "the second mode is the character mode");
            Click(Field<UIElement>(settings, "_BarcodeScannerModeRadioButton1"));
            Click(Field<UIElement>(settings, "_ConfigureBarcodeModeButton1"));
            var wizard = WaitFor(() => View<BarcodeConfigurationForm>());
            Check(WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS, "the configuration asks for the numbers");
            // a scan too short is refused; after its box the scanner's keys reach the wizard's window again
            TypeKeys(wizard, "$12\n");
            var next = Field<UIElement>(wizard, "_ContinueButton");
            _MainForm.BeginInvoke(new Action(() => Click(next)));
            Answer(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_TOO_SHORT, null);
            WaitFor(() => wizard.FindForm().ContainsFocus ? "the keys" : null, 5);
            TypeKeys(wizard, "$ 1234567890 \n");
            Click(Field<UIElement>(wizard, "_ContinueButton"));
            WaitFor(() => WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE ? "lower" : null);
            // the postfix ends the next scans: the wizard goes on by itself
            TypeKeys(wizard, "$abcdefghijklmnopqrstuvwxzy\n");
            WaitFor(() => WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE ? "upper" : null);
            TypeKeys(wizard, "$ABCDEFGHIJKLMNOPQRSTUVWXZY\n");
            WaitFor(() => WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL ? "special" : null);
            Click(Field<UIElement>(wizard, "_ContinueButton"));
            WaitFor(() => WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM ? "custom" : null);
            Click(Field<UIElement>(wizard, "_ContinueButton"));
            WaitFor(() => WizardSays(wizard) == Strings.SETTINGS_BARCODE_CONFIG_FINISHED ? "finished" : null);
            OnUi(() => wizard.FindForm().Menu.MenuItems[0].PerformClick());
            WaitFor(() => View<BarcodeConfigurationForm>() == null ? "closed" : null);
            CloseSettings(settings);
            WaitFor(() => BarcodeManager.IsCharacterMode && BarcodeManager.Reader != null ? "character mode" : null);
            // the login's settings keep what the configuration learnt: "$" (Shift+4) before a scan, Enter after it
            Check(SessionManager.Instance.AppDataBaseManager.LoadSetting("SettingBarcodePrefix") == "0," + (int)(Keys.D4 | Keys.Shift) + ";2,36;1," + (int)(Keys.D4 | Keys.Shift)
                && SessionManager.Instance.AppDataBaseManager.LoadSetting("SettingBarcodePostfix") == "0,13;2,13;1,13"
                && SessionManager.Instance.AppDataBaseManager.LoadSetting("SettingBarcodeTranslations") == "122,121;121,122;90,89;89,90", "the prefix, the postfix and the y/z swap are saved");

            // the settings start the pages anew from the home page; there a code typed with the scanner's prefix and
            // postfix on Item Scan opens its item
            var home = WaitFor(() => Newest<HomeForm>());
            Rows(home, "TitleColId");
            TapRow(home, "TitleColId", "Item Scan");
            Showing<ListForm>("1900-S Paris Guest Chair, black", "FirstLineColId");
            TypeKeys(Newest<ListForm>(), "$4006381333931\n");
            Showing<AldeLin.Card.CardForm>("No. | 1900-S", "FirstLineColId", "SecondLineColId");
        }

        // Key assignment: with the shortcuts switched on in the settings, the home page's menu Settings → Shortcuts
        // lists the global shortcuts, among them the character-mode scanner's prefix (not editable); the Lock row's
        // button opens the key capture (ButtonPressForm), and the key released there is the Lock shortcut.
        static void AKeyIsAssignedToTheLockShortcut()
        {
            var settings = OpenSettings();
            Click(Field<UIElement>(settings, "_EnableShortcutCheckBox"));
            CloseSettings(settings);
            Check(SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShortcutEnabled", false), "the shortcuts are on");
            // the settings start the pages anew from the home page, whose menu's Settings group now holds Shortcuts
            var home = WaitFor(() => Newest<HomeForm>());
            Rows(home, "TitleColId");
            ChooseFromMenu(home, null, Strings.MENU_SETTINGS);
            ChooseFromMenu(home, "MENU_SHORTCUT", null);
            var shortcuts = WaitFor(() => View<AldeLin.Shortcut.ShortcutUserControl>());
            var global = Field<AdvancedList>(shortcuts, "_ListGlobal");
            Check(OnUi(() => global.DataRows.Cast<Row>().Any(r => ((AldeLin.Shortcut.ShortcutItem)r.Tag).RealValue == "BarcodePrefixFirstCharacter" && (string)r["KeyColId"] != "")),
                "the scanner's prefix is a global shortcut");
            // the row's "..." button, which assigns a key
            TapCell(global, r => ((AldeLin.Shortcut.ShortcutItem)r.Tag).RealValue == "Lock", 3);
            var press = WaitFor(() => View<ButtonPressForm>());
            OnUi(() => Invoke(press.FindForm(), "OnKeyUp", new KeyEventArgs(Keys.F5)));
            WaitFor(() => View<ButtonPressForm>() == null ? "captured" : null);
            Check(SessionManager.Instance.ShortcutSettingsManager.GetGlobal((int)Keys.F5) == AldeLin.Shortcut.GlobalShortcut.Lock, "F5 is the Lock shortcut");
            Check(OnUi(() => global.DataRows.Cast<Row>().Any(r => ((AldeLin.Shortcut.ShortcutItem)r.Tag).RealValue == "Lock" && (string)r["KeyColId"] != "")), "the Lock row shows its key");
            OnUi(() => shortcuts.FindForm().Menu.MenuItems[0].PerformClick());
            WaitFor(() => View<AldeLin.Shortcut.ShortcutUserControl>() == null ? "closed" : null);
            // the shortcuts go off again: the jobs after this one find the settings at the menu's top
            ChooseFromMenu(home, null, Strings.MENU_SETTINGS);
            ChooseFromMenu(home, "SETTINGS", null);
            var again = WaitFor(() => View<AldeLin.Settings.SettingForm>());
            TapTab(again, "General");
            Click(Field<UIElement>(again, "_EnableShortcutCheckBox"));
            CloseSettings(again);
        }

        /// <summary>The home page's close and its question's Log out: the login form shows again (the next jobs start
        /// there).</summary>
        static void LogOutFromTheHome()
        {
            // as a user, once the work the last step started (e.g. going offline) has ended: the posted tap is lost else
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);
            var close = OnUi(() => Field<UIElement>(Find<HeaderControl>(WaitFor(() => Newest<HomeForm>())), "_CloseButton"));
            // the question is modal: the tap is posted, so the runner answers it
            _MainForm.BeginInvoke(new Action(() => Click(close)));
            Answer("log out", true);
            // the login window, under the home until the logout has closed it, is the user's once the home has gone
            WaitFor(() => View<HomeForm>() == null ? View<LoginForm>() : null, 60);
        }

        /// <summary>The page's menu button, unless a menu is open, then the menu's item of the id or of the title.</summary>
        static void ChooseFromMenu(Control page, string id, string title)
        {
            if (!OnUi(() => Application.OpenForms.OfType<AldeLin.Utils.ModalMenu.ModalMenu>().Any(m => m.Visible)))
                Click(OnUi(() => Field<UIButton>(Find<HeaderControl>(page), "_ImageMenuButton")));
            WaitFor(() => OnUi(() => Application.OpenForms.OfType<AldeLin.Utils.ModalMenu.ModalMenu>().FirstOrDefault(m => m.Visible
                && Find<AdvancedList>(m).DataRows.Cast<Row>().Any(r => id != null ? ((MNMenuItem)r.Tag).Id == id : ((MNMenuItem)r.Tag).Title == title))), menu => OnUi(() =>
            {
                var row = Find<AdvancedList>(menu).DataRows.Cast<Row>().First(r => id != null ? ((MNMenuItem)r.Tag).Id == id : ((MNMenuItem)r.Tag).Title == title);
                row.Selected = true;
                menu.PressMenuItem();
            }), false);
        }

        static string WizardSays(BarcodeConfigurationForm wizard)
        {
            return OnUi(() => Field<UILabel>(wizard, "_PleaseScanBarcodeLabel").Text);
        }

        /// <summary>
        /// The keys of the text as a keyboard-wedge scanner types them into the form that shows the view: each
        /// character's key down (with Shift for an upper-case letter and "$"), its character, its key up; "\n" is Enter.
        /// </summary>
        static void TypeKeys(Control view, string text)
        {
            OnUi(() =>
            {
                var form = view.FindForm();
                Check(form != null, "the keys go to the form of " + view.GetType().Name);
                foreach (char c in text)
                {
                    Keys key = c == '\n' ? Keys.Return : c == ' ' ? Keys.Space : c == '$' ? Keys.D4 | Keys.Shift
                        : char.IsDigit(c) ? Keys.D0 + (c - '0') : (Keys.A + (char.ToUpper(c) - 'A')) | (char.IsUpper(c) ? Keys.Shift : Keys.None);
                    Invoke(form, "OnKeyDown", new KeyEventArgs(key));
                    Invoke(form, "OnKeyPress", new KeyPressEventArgs(c == '\n' ? '\r' : c));
                    Invoke(form, "OnKeyUp", new KeyEventArgs(key));
                }
            });
        }

        /// <summary>From the login form the previous job left (its configuration list may be open): Log in, and the
        /// answers to the licence warning and (No) to the refresh question until the home pages show.</summary>
        static void LogInAgain()
        {
            var configurations = View<LoginConfigurationListForm>();
            if (configurations != null)
                TapCell(Find<AdvancedList>(configurations), r => (string)r["SavedConfigColId"] == "ERP renamed", 0);
            var login = WaitFor(() => View<LoginConfigurationListForm>() == null ? View<LoginForm>() : null);
            Click(Field<UIElement>(login, "_btnLogin"));
            // the refresh question may come after the home pages show
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while ((View<HomeForm>() == null || quiet.Elapsed.TotalSeconds < 3) && watch.Elapsed.TotalSeconds < 120)
            {
                var question = OnUi(() => Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault());
                if (question != null)
                {
                    quiet.Restart();
                    Console.WriteLine("  asked: " + BoxText(question));
                    Click(OnUi(() => Find<Resco.UIElements.Controls.UIElementPanelControl>(question).Children.OfType<UIButton>().Last()));
                    WaitFor(() => Application.OpenForms.OfType<MessageBoxForm>().Contains(question) ? null : "answered", boxAwaited: true);
                }
                Thread.Sleep(200);
            }
            WaitFor(() => View<HomeForm>());
        }
    }
}
