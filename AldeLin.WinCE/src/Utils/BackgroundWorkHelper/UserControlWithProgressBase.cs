/*
 * Adds progress display and modal dialogs to a page by handing every such call to one
 * ProgressBaseHelper, which the constructor creates with this control as its view. The question,
 * warning, error and message methods return the helper's results unchanged. Their owner overloads
 * pass the owner on as given. The cancel settings and the background-worker flag are only stored
 * here. Destroy tears the page down first and the helper after it.
 */
using AldeLin.Utils.Modal;
using System;
using AldeLin.Utils.BackgroundWorkHelper;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public class UserControlWithProgressBase : PageUserControl, IProgressView
    {
        /// <summary>
        /// Set in the constructor, before any forwarded member can be called. Because the field is
        /// protected, subclasses can reach the helper directly.
        /// </summary>
        protected ProgressBaseHelper _ProgressBaseHelper;

        public UserControlWithProgressBase()
        {
            _ProgressBaseHelper = new ProgressBaseHelper(this);
        }

        /// <summary>
        /// Nothing in this class reads or sets this flag; it only holds the value it is given.
        /// </summary>
        public bool IsBackgroundWorkerFinished { get; set; }

        /// <summary>
        /// Both the getter and the setter go straight to the helper, so the visible state lives
        /// there and not in this control.
        /// </summary>
        public bool IsProgressVisible
        {
            get { return _ProgressBaseHelper.IsProgressVisible; }
            set { _ProgressBaseHelper.IsProgressVisible = value; }
        }

        public string ProgressMessage
        {
            get { return _ProgressBaseHelper.ProgressMessage; }
            set { _ProgressBaseHelper.ProgressMessage = value; }
        }

        /// <summary>
        /// Forwards invokable and param to the helper unchanged.
        /// </summary>
        public void InvokeFinished(Action<object> invokable, object param)
        {
            _ProgressBaseHelper.InvokeFinished(invokable, param);
        }

        public bool ShowYesNoQuestion(string title, string question)
        {
            return _ProgressBaseHelper.ShowYesNoQuestion(title, question);
        }

        public bool ShowYesNoQuestion(string title, string question, object owner)
        {
            return _ProgressBaseHelper.ShowYesNoQuestion(title, question, owner);
        }

        public bool ShowOKCancelQuestion(string title, string question)
        {
            return _ProgressBaseHelper.ShowOKCancelQuestion(title, question);
        }

        public bool ShowOKCancelQuestion(string title, string question, object owner)
        {
            return _ProgressBaseHelper.ShowOKCancelQuestion(title, question, owner);
        }

        public void ShowWarning(string warning)
        {
            _ProgressBaseHelper.ShowWarning(warning);
        }

        public void ShowWarning(string warning, object owner)
        {
            _ProgressBaseHelper.ShowWarning(warning, owner);
        }


        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction)
        {
            return _ProgressBaseHelper.ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction);
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, object owner)
        {
            return _ProgressBaseHelper.ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction, owner);
        }

        /// <summary>
        /// The helper's int result comes back as is; this class gives it no meaning of its own.
        /// </summary>
        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons)
        {
            return _ProgressBaseHelper.ShowQuestionWithButtons(title, question, buttons);
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, object owner)
        {
            return _ProgressBaseHelper.ShowQuestionWithButtons(title, question, buttons, owner);
        }

        /// <summary>
        /// The progress form has no cancel button, so the flag and the action are only kept.
        /// </summary>
        public bool IsCancelable { get; set; }

        /// <summary>
        /// Kept for subclasses; nothing in this class invokes it.
        /// </summary>
        protected Action _CancelClicked;

        public void SetCancelClicked(Action cancelClicked)
        {
            _CancelClicked = cancelClicked;
        }

        /// <summary>
        /// The playSound overload is forwarded in the same way as the other ShowYesNoQuestion
        /// forms.
        /// </summary>
        public bool ShowYesNoQuestion(string title, string question, object owner, bool playSound)
        {
            return _ProgressBaseHelper.ShowYesNoQuestion(title, question, owner, playSound);
        }

        public void ShowError(Exception ex, object owner)
        {
            _ProgressBaseHelper.ShowError(ex, owner);
        }

        public void ShowModalDialog(Action<Action> showAction)
        {
            _ProgressBaseHelper.ShowModalDialog(showAction);
        }

        public void Show(string title, string text)
        {
            _ProgressBaseHelper.Show(title, text);
        }

        /// <summary>
        /// Does nothing: the flag is accepted and no check is made.
        /// </summary>
        public void CheckConfigurationIsProper(bool isOfflineAdminEnabled)
        { }

        /// <summary>
        /// base.Destroy runs first and clears the page callbacks. The helper is destroyed only
        /// afterwards, so it still exists while the page is torn down.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _ProgressBaseHelper.Destroy();
        }
    }
}
