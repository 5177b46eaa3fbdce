/*
 * Offers PIN setup once per login and runs the PIN entry dialog. ShowSetPinIfNeeded asks only when
 * PIN login is allowed and the question has not yet been shown for this login, and it calls finish
 * whatever the answer. SetPin asks for a PIN of at least four digits twice. It stores the PIN in
 * the login configuration only when both entries match. ResetPIN clears both stored PIN fields.
 */
using System;
using AldeLin.Controls;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class PinSetHandler
    {
        private const int MIN_PIN_LENGTH = 4;

        public static void ShowSetPinIfNeeded(Action finish)
        {
            if (!SessionManager.Instance.GeneralSetting.IsPINLoginAllowed)
            {
                ActionHelper.Call(finish);
                return;
            }

            if (SessionManager.Instance.SettingsByLogin.LoadSettingBool("IsPINSetViewShown"))
            {
                ActionHelper.Call(finish);
                return;
            }
            // The flag is saved before the question, so the question is not shown again for this
            // login even when the user answers no.
            SessionManager.Instance.SettingsByLogin.SaveSetting("IsPINSetViewShown", true);

            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.PIN_SET, string.Format(Strings.PIN_DO_YOU_WANT_SET,
                SessionManager.Instance.LoginConfiguration.IsO365Auth ? "\n" + Strings.PIN_IT_IS_RECOMMENDED : string.Empty), (yes) =>
                {
                    if (yes)
                    {
                        // finish runs whether the PIN was set or the dialog was cancelled.
                        SetPin(null, (success) =>
                        {
                            ActionHelper.Call(finish);
                        });
                    }
                    else
                    {
                        ActionHelper.Call(finish);
                    }
                });
        }

        public static void SetPin(object owner, Action<bool> finishAction)
        {
            // Both locals are captured by the OK callback and keep the first entry between the two
            // presses of OK.
            int setCount = 0;
            string pinValue = null;

            IInputView view = MNPlatform.Inst.ViewFactory.CreateInputView();
            view.Init(string.Empty, Strings.PIN_PLEASE_PROVIDE_PIN, true,
                SessionManager.Instance.LoginConfiguration.IsO365Auth ? Strings.PIN_OFFLINE_ONLY : null,
                SessionManager.Instance.GeneralSetting.IsPINLoginAllowed);

            var controller = new ControllerWithViewBase(view);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, "PIN", controller,
            ModalDialogButtonListHelper.GetOKCancelButtons((rect) =>
            {
                string val = view.Value;
                // Returning false keeps the dialog open so the user can correct the value.
                if (val.Length < MIN_PIN_LENGTH)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(string.Format(Strings.PIN_LEAST_NUMBER, MIN_PIN_LENGTH), null);
                    return false;
                }

                foreach (char ch in val)
                {
                    // Only ASCII digits 0 to 9 pass. For example, "12a4" or a value with a space
                    // is rejected.
                    if (ch < '0' || ch > '9')
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PIN_ONLY_NUMBER, null);
                        return false;
                    }
                }

                // The first valid entry is stored and the description changes to ask for re-entry;
                // the dialog stays open.
                if (setCount == 0)
                {
                    setCount++;
                    pinValue = val;
                    view.SetDescription(Strings.PIN_RE_ENTER_PIN);
                    return false;
                }
                else if (pinValue == val)
                {
                    // With the checkbox unchecked, the PIN also replaces the saved password:
                    // SavePassword is turned off and PIN is set. O365PIN is set in both cases.
                    if (!view.IsCheckboxChecked)
                    {
                        SessionManager.Instance.LoginConfiguration.SavePassword = false;
                        SessionManager.Instance.LoginConfiguration.PIN = pinValue;
                    }

                    SessionManager.Instance.LoginConfiguration.O365PIN = pinValue;

                    LoginConfigurationManager.Instance.Update(SessionManager.Instance.LoginConfiguration);

                    ActionHelper.Call(finishAction, true);
                    return true;
                }
                else
                {
                    // A mismatch keeps setCount and the first PIN, so the next entry is compared
                    // with that first PIN again.
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.INVALID_PIN, null);
                    return false;
                }
            }, (rect) =>
            {
                // Cancel reports false without changing the login configuration.
                ActionHelper.Call(finishAction, false);
            }), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// Clears both PIN fields and persists the configuration; other login settings stay as they
        /// are.
        /// </summary>
        public static void ResetPIN()
        {
            SessionManager.Instance.LoginConfiguration.PIN = null;
            SessionManager.Instance.LoginConfiguration.O365PIN = null;
            LoginConfigurationManager.Instance.Update(SessionManager.Instance.LoginConfiguration);
        }
    }
}
