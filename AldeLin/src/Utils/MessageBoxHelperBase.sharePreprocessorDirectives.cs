/*
 * Base class for the platform message box helpers. The public Show, ShowError, ShowWarning and
 * question overloads fill in defaults (sound on, no owner, no check box) and, unless a derived
 * class overrides the virtual Show overloads, end in one private ShowQuestionWithButtons. That
 * method logs the texts and drops a request whose title and text match a box still open. It then
 * plays the error or message sound if the login settings enable it, and hands the box to the
 * abstract ShowQuestionWithButtonsReal for display. Each open box's id, and its box object when
 * one is returned, stay in two lists until its close callback runs; GetTopMost reads the object
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Settings;
using AldeLin.Utils.Modal;

namespace AldeLin.Utils
{
    public abstract class MessageBoxHelperBase : IMessageBoxHelper
    {
        /// <summary>
        /// Only read in this class; it stays false unless a derived class sets it.
        /// </summary>
        protected bool _IsDisplayed = false;
        public bool IsDisplayed
        {
            get
            {
                return _IsDisplayed;
            }
        }

        public abstract PagesController PagesController { set; }

        public abstract bool CloseMessageBox(AldeLin.ViewModelController.ControllerBase controller, bool withAccept);

        public virtual void CloseMessageBox()
        { }

        /// <summary>
        /// Error overloads default to sound on and no owner, and end in the private Show with
        /// PlaySound.Error.
        /// </summary>
        public void ShowError(string error)
        {
            this.ShowError(error, null);
        }

        public void ShowError(string error, Action finishedAction)
        {
            this.ShowError(error, finishedAction, true);
        }

        public void ShowError(string error, Action finishedAction, bool playSound)
        {
            this.ShowError(error, finishedAction, null, playSound);
        }

        public void ShowError(string error, Action finishedAction, object owner)
        {
            this.ShowError(error, finishedAction, owner, true);
        }

        /// <summary>
        /// Errors use the Error sound, gated by the PlaySoundOnError setting; warnings and plain
        /// messages use the Message sound.
        /// </summary>
        public void ShowError(string error, Action finishedAction, object owner, bool playSound)
        {
            this.Show(AldeLin.Resources.Strings.Strings.ERROR_TITLE, error, finishedAction, owner, playSound ? PlaySound.Error : PlaySound.None);
        }

        /// <summary>
        /// Warning overloads default the same way and show under the localized warning title.
        /// </summary>
        public void ShowWarning(string warning)
        {
            this.ShowWarning(warning, null);
        }

        public void ShowWarning(string warning, Action finishedAction)
        {
            this.ShowWarning(warning, finishedAction, true);
        }

        public void ShowWarning(string warning, Action finishedAction, bool playSound)
        {
            this.ShowWarning(warning, finishedAction, null, playSound);
        }

        public void ShowWarning(string warning, Action finishedAction, object owner)
        {
            this.ShowWarning(warning, finishedAction, owner, true);
        }

        public void ShowWarning(string warning, Action finishedAction, object owner, bool playSound)
        {
            // Goes through the virtual Show, so a derived override also changes warnings;
            // ShowError bypasses it through the private PlaySound overload.
            this.Show(AldeLin.Resources.Strings.Strings.WARNING_TITLE, warning, finishedAction, owner, playSound);
        }

        /// <summary>
        /// Shows the given buttons under the warning title; finishedAction runs for any button and
        /// is not told which one was pressed.
        /// </summary>
        public void ShowWarning(string warning, Action finishedAction, ModalDialogButton[] buttons, object owner, bool playSound, bool isScrollable)
        {
            this.ShowQuestionWithButtons(null, AldeLin.Resources.Strings.Strings.WARNING_TITLE, warning, buttons, (i, b) =>
            {
                if (finishedAction != null)
                    finishedAction();
            }, owner, null, playSound ? PlaySound.Message : PlaySound.None, isScrollable);
        }

        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction)
        {
            this.ShowWarningWithCheckBox(warning, checkBoxText, finishedAction, true);
        }

        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction, bool playSound)
        {
            this.ShowWarningWithCheckBox(warning, checkBoxText, finishedAction, null, playSound);
        }

        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction, object owner)
        {
            this.ShowWarningWithCheckBox(warning, checkBoxText, finishedAction, owner, true);
        }

        /// <summary>
        /// A single OK button; finishedAction gets only the check box state.
        /// </summary>
        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionWithButtons(AldeLin.Resources.Strings.Strings.WARNING_TITLE, warning, new ModalDialogButton[]{new ModalDialogButtonText(ModalDialogButtonType.OK)}, (index, check) =>
            {
                if (finishedAction != null)
                    finishedAction(check);
            }, owner, checkBoxText, playSound);
        }

        /// <summary>
        /// Plain message overloads default to no callback, sound on and no owner; the title is the
        /// caller's.
        /// </summary>
        public void Show(string title, string text)
        {
            this.Show(title, text, null);
        }

        public void Show(string title, string text, Action finishedAction)
        {
            this.Show(title, text, finishedAction, true);
        }

        public void Show(string title, string text, Action finishedAction, bool playSound)
        {
            this.Show(title, text, finishedAction, null, playSound);
        }

        public virtual void Show(string title, string text, Action finishedAction, object owner)
        {
            this.Show(title, text, finishedAction, owner, true);
        }

        /// <summary>
        /// Shows a single OK button; finishedAction, if given, runs when the box closes.
        /// </summary>
        public virtual void Show(string title, string text, Action finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionWithButtons(title, text, new ModalDialogButton[]{new ModalDialogButtonText(ModalDialogButtonType.OK)}, (i, b) =>
            {
                if (finishedAction != null)
                    finishedAction();
            }, owner, playSound);
        }

        /// <summary>
        /// Takes a PlaySound value instead of a bool so that ShowError can request the Error sound;
        /// it calls the dispatching overload directly.
        /// </summary>
        private void Show(string title, string text, Action finishedAction, object owner, PlaySound playSound)
        {
            this.ShowQuestionWithButtons(null, title, text, new ModalDialogButton[]{new ModalDialogButtonText(ModalDialogButtonType.OK)}, (i, b) =>
            {
                if (finishedAction != null)
                    finishedAction();
            }, owner, null, playSound, false);
        }

        /// <summary>
        /// Questions without a title use the localized warning title.
        /// </summary>
        public void ShowYesNoQuestion(string question, Action<bool> finishedAction)
        {
            this.ShowYesNoQuestion(question, finishedAction, true);
        }

        public void ShowYesNoQuestion(string question, Action<bool> finishedAction, bool playSound)
        {
            this.ShowYesNoQuestion(question, finishedAction, null, playSound);
        }

        public void ShowYesNoQuestion(string question, Action<bool> finishedAction, object owner)
        {
            this.ShowYesNoQuestion(question, finishedAction, owner, true);
        }

        public void ShowYesNoQuestion(string question, Action<bool> finishedAction, object owner, bool playSound)
        {
            this.ShowYesNoQuestion(AldeLin.Resources.Strings.Strings.WARNING_TITLE, question, finishedAction, owner, playSound);
        }

        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction)
        {
            this.ShowYesNoQuestion(title, question, finishedAction, true);
        }

        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction, bool playSound)
        {
            this.ShowYesNoQuestion(title, question, finishedAction, null, playSound);
        }

        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction, object owner)
        {
            this.ShowYesNoQuestion(title, question, finishedAction, owner, true);
        }

        /// <summary>
        /// Yes is the first button, so finishedAction receives true for Yes and false for No.
        /// </summary>
        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionMessage(title, question, ModalDialogButtonType.Yes, ModalDialogButtonType.No, true, finishedAction, owner, playSound);
        }

        /// <summary>
        /// Button index 0 is buttonType1, so the callback gets true only for the first button; for
        /// example, OK/Cancel gives true for OK and false for Cancel.
        /// </summary>
        private void ShowQuestionMessage(string title, string message, ModalDialogButtonType buttonType1, ModalDialogButtonType buttonType2, bool negButtonIsDefault, Action<bool> finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionWithButtons(title, message, new ModalDialogButton[]{new ModalDialogButtonText(buttonType1), new ModalDialogButtonText(buttonType2)}, (index, isChecked) =>
            {
                finishedAction(index == 0);
            }, owner, playSound);
        }

        public void ShowOKCancelQuestion(string title, string question, Action<bool> finishedAction, object owner)
        {
            this.ShowOKCancelQuestion(title, question, finishedAction, owner, true);
        }

        public void ShowOKCancelQuestion(string title, string question, Action<bool> finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionMessage(title, question, ModalDialogButtonType.OK, ModalDialogButtonType.Cancel, true, finishedAction, owner, playSound);
        }

        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction)
        {
            this.ShowQuestionWithCheckbox(title, question, checkBoxText, isOkCancel, resultAction, true);
        }

        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction, bool playSound)
        {
            this.ShowQuestionWithCheckbox(title, question, checkBoxText, isOkCancel, resultAction, null, playSound);
        }

        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction, object owner)
        {
            this.ShowQuestionWithCheckbox(title, question, checkBoxText, isOkCancel, resultAction, owner, true);
        }

        /// <summary>
        /// The check box state is passed with the answer. With OK/Cancel, resultAction runs only
        /// when OK (index 0) is pressed, and Cancel produces no callback. With Yes/No it runs for
        /// both buttons, with true for Yes.
        /// </summary>
        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction, object owner, bool playSound)
        {
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
            
            if (isOkCancel)
            {
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.OK));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel));
            }
            else
            {
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Yes));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.No));
            }

            Action<int, bool> action = (index, isChecked) =>
            {
                if (isOkCancel)
                {
                    if (index == 0)
                    {
                        resultAction(true, isChecked);
                    }
                }
                else
                {
                    resultAction(index == 0, isChecked);
                }
            };
				
            this.ShowQuestionWithButtons(title, question, buttons.ToArray(), action, owner, checkBoxText, playSound);
        }

        public void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction)
        {
            this.ShowQuestionWithButtons(id, title, question, buttons, finishedAction, true);
        }

        public void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, bool playSound)
        {
            this.ShowQuestionWithButtons(id, title, question, buttons, finishedAction, null, null, playSound);
        }

        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction)
        {
            this.ShowQuestionWithButtons(title, question, buttons, finishedAction, true);
        }

        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, bool playSound)
        {
            this.ShowQuestionWithButtons(title, question, buttons, finishedAction, null, null, playSound);
        }

        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner)
        {
            this.ShowQuestionWithButtons(title, question, buttons, finishedAction, owner, true);
        }

        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, bool playSound)
        {
            this.ShowQuestionWithButtons(title, question, buttons, finishedAction, owner, null, playSound);
        }

        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText)
        {
            this.ShowQuestionWithButtons(title, question, buttons, finishedAction, owner, checkBoxText, true);
        }

        /// <summary>
        /// finishedAction receives the pressed button's index in buttons and whether the check box
        /// was checked.
        /// </summary>
        public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, bool playSound)
        {
            this.ShowQuestionWithButtons(null, title, question, buttons, finishedAction, owner, checkBoxText, playSound);
        }

        /// <summary>
        /// Turns the bool into PlaySound.Message or PlaySound.None and turns scrolling off.
        /// </summary>
        private void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, bool playSound)
        {
            this.ShowQuestionWithButtons(null, title, question, buttons, finishedAction, owner, checkBoxText, playSound ? PlaySound.Message : PlaySound.None, false);
        }

        // if message box with same content it is already shown do not show again
        // return true if already shown
        protected virtual bool IsMessageboxAllreadyShown(string msgBoxId)
        {
            // An id is present from registration until that box's close callback, so a second
            // request with the same title and text in that time is refused and logged.
            if (_DisplayedMSGBoxes.Contains(msgBoxId))
            {
                Trace.LogError("[::] already shown msg box! - id:" + msgBoxId);
                return true;
            }
            return false;
        }

        private void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, PlaySound playSound, bool isScrollable)
        {
            // Logging happens before the duplicate check, so refused requests are logged too.
            LogTexts(title, question);
            string msgBoxId = GenerateMsgboxId(title, question);
            // A refused request returns without showing anything, and its finishedAction is never
            // called.
            if (IsMessageboxAllreadyShown(msgBoxId))
            {
                return;
            }
            // A null or empty checkBoxText means no check box; only then is the check box logged.
            bool hasCheckBox = !string.IsNullOrEmpty(checkBoxText);

            if (hasCheckBox)
            {
                Trace.LogInfo("[::]  check box text: {0}", checkBoxText);
            }

            switch (playSound)
            {
                case PlaySound.Error:
                    // A sound plays only when a session exists and its login setting is true; each
                    // setting is read with a false default argument. PlaySound.None matches no
                    // case and plays nothing.
                    if (AldeLin.SessionManager.Instance != null && AldeLin.SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnError", false))
                        MNPlatform.Inst.PlaySound(SoundType.Error);
                    break;
                case PlaySound.Message:
                    if (AldeLin.SessionManager.Instance != null && AldeLin.SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnMessage", false))
                        MNPlatform.Inst.PlaySound(SoundType.Message);
                    break;
            }

            // msgBox is assigned only after ShowQuestionWithButtonsReal returns, so a callback
            // that runs before then removes only the id, since msgBox is still null.
            object msgBox = null;
            bool closed = false;
            // Only the question goes through ReplaceNewLine; the title and the id use the raw
            // texts.
            msgBox = ShowQuestionWithButtonsReal(id, title, ReplaceNewLine(question), buttons, (index, isChecked) =>
            {
                closed = true;
                // index is taken as a position in buttons; its Text is logged before the lists are
                // updated and finishedAction runs.
                Trace.LogInfo("[::] Message box closed with \"{0}\"", buttons[index].Text);
                RemoveMsgBoxFromDictionary(msgBox, msgBoxId);

                if (hasCheckBox)
                {
                    Trace.LogInfo("[::]  check box checked: {0}", isChecked.ToString());
                }

                // The caller's callback runs last, after the box has left both lists, so it can
                // show a box with the same text again.
                if (finishedAction != null)
                    finishedAction(index, isChecked);
            }, owner, checkBoxText, isScrollable);
            // The box is registered only after ShowQuestionWithButtonsReal returns. A box that
            // closed synchronously (a modal box, as on WinCE) is not registered, so that its id is
            // not left blocked for the next box of the same text.
            if (!closed)
                AddMsgBoxToDictionary(msgBox, msgBoxId);
        }

        /// <summary>
        /// A null box object records only the id, so GetTopMost never returns it.
        /// </summary>
        protected virtual void AddMsgBoxToDictionary(object msgBox, string msgBoxId)
        {
            if (msgBox != null)
            {
                _DisplayedObjects.Add(msgBox);
            }
            _DisplayedMSGBoxes.Add(msgBoxId);
        }

        /// <summary>
        /// List.Remove takes out one matching entry and does nothing when there is none, as for a
        /// box that closed before it was registered.
        /// </summary>
        protected virtual void RemoveMsgBoxFromDictionary(object msgBox, string msgBoxId)
        {
            if (msgBox != null)
            {
                _DisplayedObjects.Remove(msgBox);
            }
            _DisplayedMSGBoxes.Remove(msgBoxId);
        }

        /// <summary>
        /// A null title or question counts as empty, so the title Error and the text Disk full give
        /// the id "Error - Disk full".
        /// </summary>
        private string GenerateMsgboxId(string title, string question)
        {
            return string.Format("{0} - {1}", title ?? "", question ?? "");
        }
        
        public MessageBoxState GetState()
        {
            return null;
        }

        public void Show(MessageBoxState state)
        {
        }

        /// <summary>
        /// Null texts are logged as empty.
        /// </summary>
        protected void LogTexts(string title, string text)
        {
            Trace.LogInfo("[::] Show message box: {0} - {1}", title ?? "", text ?? "");
        }

        /// <summary>
        /// Turns each two-character sequence of a backslash followed by n into a real newline, so a
        /// resource text A, backslash, n, B shows as two lines.
        /// </summary>
        protected string ReplaceNewLine(string s)
        {
            return s.Replace(@"\n", "\n");
        }

        #region Shared with Windows

        /// <summary>
        /// Box objects of open boxes in the order they were registered; the last one is the most
        /// recently shown box still open.
        /// </summary>
        protected List<object> _DisplayedObjects = new List<object>();
        /// <summary>
        /// Ids of open boxes, used for the duplicate check.
        /// </summary>
        private List<string> _DisplayedMSGBoxes = new List<string>();

        /// <summary>
        /// Returns null when no box object is registered.
        /// </summary>
        public object GetTopMost()
        {
            return _DisplayedObjects.LastOrDefault<object>();
        }

        /// <summary>
        /// None plays nothing; Error and Message choose the platform sound and the setting that
        /// gates it.
        /// </summary>
        public enum PlaySound { None, Error, Message }

        /// <summary>
        /// Displays the box and, when it closes, calls finishedAction with the pressed button's
        /// index and the check box state. It returns the box object or null, and the callback may
        /// run before it returns; the caller handles both cases.
        /// </summary>
        protected abstract object ShowQuestionWithButtonsReal(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, bool scrollable);
        public abstract void Resize();

        public virtual void Destroy() {}
        #endregion
    }
}
