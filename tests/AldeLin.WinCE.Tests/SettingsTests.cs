using System;
using System.Linq;
using System.Windows.Forms;
using AldeLin;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.CustomMessageBox;
using Resco.UIElements;

namespace AldeLin.WinCE.Tests
{
    static partial class Program
    {
        // The app settings from the card's menu: toasts and the sound on changes switched off are saved with the login
        // (the toasts then stay hidden) and show so when the settings open again; Delete flow filters asks and
        // deletes; the toasts are switched back on.
        static void SettingsAreSavedAndTheirActionsRun()
        {
            var settings = OpenSettings();
            Check(OnUi(() => Field<UISwitchButton>(settings, "_ShowToastMessagesCheckBox").Checked), "toasts are on at first");
            OnUi(() =>
            {
                Field<UISwitchButton>(settings, "_ShowToastMessagesCheckBox").Checked = false;
                Field<UISwitchButton>(settings, "_PlaySoundOnModificationCheckBox").Checked = true;
            });
            var asked = TapAndAnswer(Field<UIButton>(settings, "_ResetFlowFiltersButton"));
            Check(asked.SequenceEqual(new[] { AldeLin.Resources.Strings.Strings.QUESTION_DELETE_FLOW_FILTERS }), "Delete flow filters asks first: " + string.Join(" / ", asked));
            CloseSettings(settings);
            Check(!SessionManager.Instance.SettingsByLogin.LoadSettingBool("ShowToastMessages", true), "the toasts' setting is saved off");
            Check(SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnError", false), "the sound's setting is saved on");

            // no toast shows while the setting is off (the code's toasts all go through the platform's toast helper)
            OnUi(() => MNPlatform.Inst.ToastHelper.Show("toast while off"));
            System.Threading.Thread.Sleep(500);
            Check(OnUi(() => !Application.OpenForms.OfType<ToastMessageBoxForm>().Any(f => f.Visible)), "no toast shows");

            settings = OpenSettings();
            Check(OnUi(() => !Field<UISwitchButton>(settings, "_ShowToastMessagesCheckBox").Checked && Field<UISwitchButton>(settings, "_PlaySoundOnModificationCheckBox").Checked),
                "the settings show the saved values");
            OnUi(() =>
            {
                Field<UISwitchButton>(settings, "_ShowToastMessagesCheckBox").Checked = true;
                Field<UISwitchButton>(settings, "_PlaySoundOnModificationCheckBox").Checked = false;
            });
            CloseSettings(settings);
        }

        static SettingForm OpenSettings()
        {
            ChooseFromMenu(View<CardForm>(), "SETTINGS");
            var settings = WaitFor(() => View<SettingForm>());
            TapTab(settings, "General");
            return settings;
        }

        static void CloseSettings(SettingForm settings)
        {
            OnUi(() => settings.FindForm().Menu.MenuItems[0].PerformClick());
            WaitFor(() => View<SettingForm>() == null ? "closed" : null);
        }
    }
}
