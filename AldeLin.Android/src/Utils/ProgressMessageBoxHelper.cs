/*
 * Shows platform message boxes and blocks the calling thread until the user answers. Each public
 * method wraps its dialog call in HandleShow. HandleShow posts the call through BeginInvoke and
 * waits on an AutoResetEvent that the dialog's callback sets. A progress view that is showing is
 * hidden before the dialog and restored afterwards, unless its background worker has finished by
 * then.
 */
using System;
using AldeLin.Utils.Modal;
using System.Threading;

namespace AldeLin.Utils
{
    class ProgressMessageBoxHelper
    {
        private IProgressView _ProgressView;

        public ProgressMessageBoxHelper(IProgressView progressView)
        {
            _ProgressView = progressView;
        }

        public bool ShowYesNoQuestion(string title, string question)
        {
            return ShowYesNoQuestion(title, question, null, true);
        }

        public bool ShowYesNoQuestion(string title, string question, object owner, bool playSound)
        {
            return HandleShow<bool>((result) => { MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(title, question, result, owner, playSound); });
        }

        public bool ShowOKCancelQuestion(string title, string question)
        {
            return ShowOKCancelQuestion(title, question, null);
        }

        public bool ShowOKCancelQuestion(string title, string question, object owner)
        {
            return HandleShow<bool>((action) => { MNPlatform.Inst.MessageBoxHelper.ShowOKCancelQuestion(title, question, action, owner); });
        }

        public void ShowWarning(string warning)
        {
            ShowWarning(warning, null);
        }

        public void ShowWarning(string warning, object owner)
        {
            // A warning has no answer. The close callback passes false only to release the wait.
            HandleShow<bool>((action) => { MNPlatform.Inst.MessageBoxHelper.ShowWarning(warning, () => { action(false); }, owner); });
        }

        public void ShowError(Exception ex, object owner)
        {
            HandleShow<bool>((action) => { MNPlatform.Inst.MessageBoxHelper.ShowError(ErrorHelper.GetErrorMessage(ex).ToString(), () => { action(false); }, owner); });
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction)
        {
            return ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction, null);
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, object owner)
        {
            // resultAction receives both the choice and the checkbox state, while the method
            // itself returns only the choice.
            return HandleShow<bool>((action) => { MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(title, question, checkBoxText, false, (ok, isChecked) => { if (resultAction != null) { resultAction(ok, isChecked); } action(ok); }, owner); });
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons)
        {
            return ShowQuestionWithButtons(title, question, buttons, null);
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, object owner)
        {
            // Returns the index of the pressed button; the checkbox value from the callback is
            // dropped.
            return HandleShow<int>((action) => { MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(title, question, buttons, (index, isChecked) => { action(index); }, owner); });
        }

        public void Show(string title, string text)
        {
            HandleShow<bool>((action) => { MNPlatform.Inst.MessageBoxHelper.Show(title, text, () => { action(false); }, null); });
        }

        private T HandleShow<T>(Action<Action<T>> action)
        {
            T result;
            // The posted callback writes result before calling Set, and WaitOne lets this thread
            // read it afterwards. If the callback never runs, this thread waits forever.
            EventWaitHandle waitHandle = new AutoResetEvent(false);
            result = default(T);
            // Records whether the progress view was showing, so it can be restored after the
            // answer.
            var isProgressViewVisible = HandleProgressView();
            MNPlatform.Inst.BeginInvoke(() =>
            {
                action((x) => { result = x; waitHandle.Set(); });
            });
            waitHandle.WaitOne();
            if (isProgressViewVisible)
            {
                // The restore is posted as well, so it may run after this method has already
                // returned.
                SetIsProgressVisible(true);
            }
            return result;
        }

        private bool HandleProgressView()
        {
            bool progressViewWasVisible = false;
            if (_ProgressView.IsProgressVisible)
            {
                this.SetIsProgressVisible(false);
                progressViewWasVisible = true;
            }
            return progressViewWasVisible;
        }

        private void SetIsProgressVisible(bool visible)
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                // Changes are skipped once the worker has finished, so a late restore cannot show
                // progress for work that is already done.
                if (!_ProgressView.IsBackgroundWorkerFinished)
                {
                    _ProgressView.IsProgressVisible = visible;
                }
            });
        }

        public void ShowModalDialog(Action<Action> showAction)
        {
            // showAction receives a close callback, and the calling thread stays blocked until the
            // dialog invokes it.
            HandleShow<bool>((action) => { showAction(() => {  action(false); }); });
        }

        public void Destroy()
        {
            // HandleProgressView reads _ProgressView, so no show method may be called after this.
            _ProgressView = null;
        }
    }
}
