using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Barcode;
using AldeLin.Controls;
using AldeLin.Home;
using AldeLin.Login;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.WebService;
using Resco.UIElements;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The app settings' options, one by one: the sounds, the virtual keyboard, the shortcuts, the background
        // synchronisation and its interval, the change log's clean-up interval, the picture resolution, the automatic
        // online/offline mode, the connection monitoring interval and the scan's focus behaviour are changed in the
        // home's settings; the mode's change logs the user out, and after the next login the form shows them all and
        // the program works by them. The settings' import and export, with no target on this platform, are not
        // offered. The defaults are set back after (a logout again, for the mode).
        static void TheSettingsOptionsAreKeptAfterTheNextLogin(ErpStandIn erp)
        {
            var settings = OpenSettings(LogInToTheStandIn(erp));
            var focus = BarcodeSettingsManager.Instance.Settings.FocusBehavior;
            Check(focus != BarcodeFocusBehavior.NextFieldAfterScan, "the scan's focus behaviour is another at first: " + focus);
            Check(OnUi(() => !Field<UIButton>(settings, "_ImportDeviceSettings").Visible && !Field<UIButton>(settings, "_ExportDeviceSettings").Visible),
                "the settings' import and export, which have no target here, are not offered");
            Check(OnUi(() => !Switch(settings, "_PlaySoundOnModificationCheckBox") && !Switch(settings, "_DisableVirtualKeyboardCheckBox") && !Switch(settings, "_EnableShortcutCheckBox")
                && !Switch(settings, "_EnableBGSyncCheckBox") && !Switch(settings, "_EnableAutoOnlineOfflineCheckBox")), "the switches are off at first");
            // a tapped switch shows its state: as its host draws it where it shows, it has other colours on than off
            var sound = Field<UIElement>(settings, "_PlaySoundOnModificationCheckBox");
            Func<string> colours = () => OnUi(() =>
            {
                Control host;
                var at = ShownAt(sound, false, out host);
                using (var shot = new System.Drawing.Bitmap(host.Width, host.Height))
                {
                    host.DrawToBitmap(shot, host.ClientRectangle);
                    return string.Join(" ", Enumerable.Range(at.X - 1, sound.Bounds.Width).SelectMany(x => Enumerable.Range(at.Y - 1, sound.Bounds.Height)
                        .Select(y => shot.GetPixel(x, y).Name)).Distinct().OrderBy(c => c));
                }
            });
            Click(sound);
            string on = colours();
            Click(sound);
            Check(colours() != on, "the sound's switch shows on and off apart");
            // the automatic mode's list has no Never: 30 s is its third entry
            SwitchAndType(settings, "120", "7", "320", "240", 2, BarcodeFocusBehavior.NextFieldAfterScan);
            Check(OnUi(() => Switch(settings, "_EnableAutoOnlineOfflineCheckBox") && Shown(settings) == "30 " + Strings.TEXT_SECS), "the mode's switch is on and 30 s chosen: " + Shown(settings));
            // a clean-up interval that is no number is refused with the format error, and the settings stay open
            OnUi(() => Type(settings, "_TxtCleanUpInterval", "7 days"));
            _MainForm.BeginInvoke(new Action(() => settings.FindForm().Menu.MenuItems[0].PerformClick()));
            Answer(Strings.FORMAT_ERROR, null);
            Check(View<SettingForm>() == settings && SessionManager.Instance.SettingsByLogin.LoadSettingInt("ChangeLogCleanUpInterval", 10) == 10, "the settings stay open, unsaved");
            OnUi(() => Type(settings, "_TxtCleanUpInterval", "7"));
            OkAndLogIn(erp, settings);

            Check(SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled, "the shortcuts are on");
            Check(ConnectionStateManager.Inst.IsAutoOnlineOfflineMode, "the login is in the automatic online/offline mode");
            Check(ConnectionStateMonitor.Instance.IntervalSec == 30, "the connection is checked every 30 s: " + ConnectionStateMonitor.Instance.IntervalSec);
            Check(SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingsPhotoSizeW", 480) == 320, "the picture resolution is kept");
            Check(BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.NextFieldAfterScan, "the scan moves to the next field");
            // a card's text editor opens with the virtual keyboard off
            // a tap while the home still redraws after the login is lost: the user taps again
            var customers = ClickUntilShown(() => TapRow(View<HomeForm>(), "TitleColId", "Customers"), () => View<AldeLin.List.ListForm>());
            TapRow(customers, "FirstLineColId", "C00020 Trey Research");
            WaitFor(() => View<AldeLin.Card.CardForm>());
            var editor = OpenEditor("Name");
            Check(OnUi(() => !Field<Microsoft.WindowsCE.Forms.InputPanel>(Find<AldeLin.Card.ModifyControl.TextControl>(editor), "_InputPanel").Enabled), "the editor's virtual keyboard is off");
            OnUi(() => editor.Menu.MenuItems[editor.Menu.MenuItems.Count - 1].PerformClick());
            WaitFor(() => Editor() == null ? "closed" : null);

            settings = OpenSettings(BackToTheOnlineHome());
            Check(OnUi(() => Switch(settings, "_PlaySoundOnModificationCheckBox") && Switch(settings, "_DisableVirtualKeyboardCheckBox") && Switch(settings, "_EnableShortcutCheckBox")
                && Switch(settings, "_EnableBGSyncCheckBox") && Switch(settings, "_EnableAutoOnlineOfflineCheckBox")
                && Field<UIRadioButton>(settings, FocusRadios[BarcodeFocusBehavior.NextFieldAfterScan]).Checked), "the switches and the focus behaviour show so after the login");
            string shown = OnUi(() => string.Join(" ", new[] { "_TxtBackgroundSynchInterval", "_TxtCleanUpInterval", "_PhotoSizeWidth", "_PhotoSizeHeight" }
                .Select(t => Field<UITextBox>(settings, t).Text)) + " " + Shown(settings));
            Check(shown == "120 7 320 240 30 " + Strings.TEXT_SECS, "the form shows the saved values: " + shown);

            // the defaults again
            // with Never back at the top, 10 s is the third entry
            SwitchAndType(settings, "5", "10", "480", "640", 2, focus);
            OkAndLogIn(erp, settings);
            Check(!ConnectionStateManager.Inst.IsAutoOnlineOfflineMode && !SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled
                && ConnectionStateMonitor.Instance.IntervalSec == 10 && BarcodeSettingsManager.Instance.Settings.FocusBehavior == focus, "the defaults are back");
            // the mode switched off keeps the program offline: the user goes online
            BackToTheOnlineHome();
        }

        // The settings' commands: Delete stored answers asks and forgets the answers the user had the app remember;
        // Delete cacheable files asks and deletes the downloaded files of the card images' folder; Export app data
        // zips the login's data and the trace and saves the zip where the user chooses in the save dialog.
        static void TheSettingsCommandsRun(ErpStandIn erp)
        {
            var home = View<HomeForm>() ?? LogInToTheStandIn(erp);
            // an answer remembered ("do not ask again" on the picture size) and a downloaded file no record holds
            DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.ResizePicture, true);
            string images = MNPlatform.Inst.SystemFileHelper.GetFullPath(SessionManager.Instance.FileHelper.GetCardImagesDir());
            Directory.CreateDirectory(images);
            string downloaded = Path.Combine(images, "Customer_C00010_Picture.jpg");
            File.WriteAllBytes(downloaded, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            var settings = OpenSettings(home);
            var asked = TapAndAnswer(Field<UIButton>(settings, "_ResetDialogPrefButton"));
            Check(asked.SequenceEqual(new[] { Strings.QUESTION_DIALOG_ARE_YOU_SURE }), "Delete stored answers asks first: " + string.Join(" / ", asked));
            Check(DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.ResizePicture) == AnswerStored.NOT_SET, "the stored answer is forgotten");

            asked = TapAndAnswer(Field<UIButton>(settings, "_DeleteCacheableFilesButton"));
            Check(asked.SequenceEqual(new[] { Strings.QUESTION_DELETE_CACHEABLE_FILES }), "Delete cacheable files asks first: " + string.Join(" / ", asked));
            WaitFor(() => File.Exists(downloaded) ? null : "deleted");

            string zip = Path.Combine(Path.GetTempPath(), "aldelin-export-" + Guid.NewGuid().ToString("N") + ".zip");
            // the save dialog is modal: the click returns when it closes
            _MainForm.BeginInvoke(new Action(() => Click(Field<UIElement>(settings, "_ExportAppDataButton"))));
            var dialog = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => FindAll<ComboBox>(f).Any(c => c.DropDownStyle == ComboBoxStyle.DropDown)), 60);
            // Mono's save dialog is wider than the screen, its Save button off it: the user types the path and Enter
            OnUi(() =>
            {
                var name = FindAll<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = zip;
                Invoke(name, "ProcessDialogKey", Keys.Return);
            });
            WaitFor(() => File.Exists(zip) && !AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? "saved" : null);
            using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
            {
                var names = archive.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).ToList();
                Console.WriteLine("  exported: " + string.Join(" ", names.Take(12)) + (names.Count > 12 ? " ..." : ""));
                Check(names.Any(n => n.EndsWith(LoginConfigurationManager.FILE_NAME)), "the zip holds the login configuration");
                Check(names.Any(n => n.EndsWith(".sdf")), "the zip holds the login's databases");
                var trace = archive.GetEntry("AldeLinTrace.txt");
                Check(trace != null && new StreamReader(archive.GetInputStream(trace)).ReadToEnd().Contains("Connection open id"), "the zip holds the trace");
            }
            File.Delete(zip);
            CloseSettings(settings);
        }

        /// <summary>The home's settings, once its start-up work is done (in the menu's Settings group while the shortcuts are on).</summary>
        static SettingForm OpenSettings(HomeForm home)
        {
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "idle", 60);
            if (SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
            {
                ChooseFromMenu(home, null, Strings.MENU_SETTINGS);
                ChooseFromMenu(home, "SETTINGS", null);
            }
            else
                ChooseFromMenu(home, "SETTINGS");
            var settings = WaitFor(() => View<SettingForm>());
            TapTab(settings, "General");
            return settings;
        }

        /// <summary>
        /// Taps the switches (sounds, virtual keyboard, shortcuts, background synchronisation, automatic mode), types
        /// the intervals and, on the Camera tab, the picture resolution; chooses the monitoring interval of the index
        /// and, on the Barcode tab, the scan's focus behaviour.
        /// </summary>
        static void SwitchAndType(SettingForm settings, string synchronisation, string cleanUp, string width, string height, int monitoring, BarcodeFocusBehavior focus)
        {
            foreach (var name in new[] { "_PlaySoundOnModificationCheckBox", "_DisableVirtualKeyboardCheckBox", "_EnableShortcutCheckBox", "_EnableBGSyncCheckBox", "_EnableAutoOnlineOfflineCheckBox" })
                Click(Field<UIElement>(settings, name));
            TapTab(settings, "Barcode");
            Click(Field<UIElement>(settings, FocusRadios[focus]));
            Check(OnUi(() => Field<UIRadioButton>(settings, FocusRadios[focus]).Checked), "the focus behaviour is chosen: " + focus);
            OnUi(() =>
            {
                Type(settings, "_TxtBackgroundSynchInterval", synchronisation);
                Type(settings, "_TxtCleanUpInterval", cleanUp);
                TapTab(settings, "Camera");
                Type(settings, "_PhotoSizeWidth", width);
                Type(settings, "_PhotoSizeHeight", height);
                Field<UIComboBox>(settings, "_ConnStateMonIntervalCmb").SelectedIndex = monitoring;
            });
        }

        static readonly System.Collections.Generic.Dictionary<BarcodeFocusBehavior, string> FocusRadios = new System.Collections.Generic.Dictionary<BarcodeFocusBehavior, string>
        {
            { BarcodeFocusBehavior.Off, "_FocusBehaviorOffRadioButton" },
            { BarcodeFocusBehavior.NextFieldAfterScan, "_FocusBehaviorNextFieldAfterScanRadioButton" },
            { BarcodeFocusBehavior.SmartScanning, "_FocusBehaviorSmartScanningRadioButton" },
        };

        static bool Switch(SettingForm settings, string name)
        {
            return Field<UISwitchButton>(settings, name).Checked;
        }

        /// <summary>The connection monitoring interval the form shows.</summary>
        static string Shown(SettingForm settings)
        {
            return OnUi(() => (string)Field<ComboBox>(Field<UIComboBox>(settings, "_ConnStateMonIntervalCmb"), "_editor").SelectedItem);
        }

        /// <summary>The settings' OK: the mode's change asks for the new login (Yes) and logs out; then the login.</summary>
        static void OkAndLogIn(ErpStandIn erp, SettingForm settings)
        {
            // an OK while the form still ends the work of the OK before (the refused value's) is lost: the user clicks again
            ClickUntilShown(() => _MainForm.BeginInvoke(new Action(() => settings.FindForm()?.Menu.MenuItems[0].PerformClick())),
                () => Application.OpenForms.OfType<AldeLin.Utils.CustomMessageBox.MessageBoxForm>().FirstOrDefault(), boxAwaited: true);
            Answer(Strings.AUTO_ONLINE_OFFLINE_LOGIN_NEEDED, Strings.YES_BUTTON_TEXT);
            WaitFor(() => View<SettingForm>() == null ? View<LoginForm>() : null, 60);
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "done", 60);
            LogInToTheStandIn(erp);
        }

        /// <summary>
        /// From where the job before left the program: its pages closed and the user logged out; then the login with
        /// the stand-in's configuration (its password typed on the lock screen if it is not remembered).
        /// </summary>
        static HomeForm LogInToTheStandIn(ErpStandIn erp)
        {
            if (View<LoginForm>() == null)
                CloseThePagesAndLogOut();
            var login = WaitFor(() => View<LoginForm>(), 60);
            WaitFor(() => AldeLin.Utils.BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress ? null : "done", 60);
            // the stand-in's configuration the jobs before logged in with (its copies last)
            string name = LoginConfigurationManager.Instance.Get().Where(c => c.Server == "127.0.0.1:" + erp.Port)
                .OrderBy(c => c.ConfigurationName != "ERP renamed" && c.ConfigurationName != "ERP stand-in").First().ConfigurationName;
            if (OnUi(() => login.LoginConfiguration.ConfigurationName) != name)
            {
                Click(Field<UIElement>(login, "_btnShowLoginConfigs"));
                TapRow(WaitFor(() => View<LoginConfigurationListForm>()), "SavedConfigColId", name);
                WaitFor(() => View<LoginConfigurationListForm>() == null ? "chosen" : null);
            }
            int logged = erp.Log.Count;
            Click(Field<UIElement>(login, "_btnLogin"));
            if (!LoginConfigurationManager.Instance.Get(name).SavePassword)
                Unlock("Admin#2026");
            return WaitForTheLogin(erp, logged);
        }
    }
}
