/*
 * Implements IProgressView as bindable progress state: visibility, message text, whether
 * cancelling is allowed, and a cancel command that forwards to a delegate set by SetCancelClicked.
 * Message and cancel-availability changes are applied later through MNPlatform.Inst.BeginInvoke.
 * Visibility changes are applied on the calling thread and also fire ProgressVisibilityChanged.
 * Every message-box request is passed to a ProgressMessageBoxHelper that is built in the
 * constructor around this instance and released in Destroy.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
using AldeLin.Utils;
using GalaSoft.MvvmLight.Threading;
using AldeLin.Utils.Modal;
using AldeLin.Common.ViewModelController;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.ViewModelController
{
    /// <summary>
    /// Progress page view
    /// </summary>
    public class ProgressViewModelBase : MNViewModelBase, IProgressView
    {
        public ProgressViewModelBase()
        {
            // The helper is given this view model and is destroyed and dropped in Destroy.
            _ProgressMessageBoxHelper = new ProgressMessageBoxHelper(this);

            CancelCommand = new RelayCommand(OnCancelCommand);
        }

        public bool IsBackgroundWorkerFinished { get; set; }

        private bool _IsProgressVisible;
        public bool IsProgressVisible
        {
            get
            {
                return _IsProgressVisible;
            }
            set
            {
                // The equality guard stops ProgressVisibilityChanged from firing on repeated
                // identical assignments; the field write, PropertyChanged and the event all run
                // synchronously on the caller's thread.
                if (_IsProgressVisible == value)
                    return;

                _IsProgressVisible = value;

                RaisePropertyChanged("IsProgressVisible");

                ProgressVisibilityChanged?.Invoke();
            }
        }

        private string _ProgressMessage;
        public string ProgressMessage
        {
            get
            {
                return _ProgressMessage;
            }
            set
            {
                // The comparison uses the field as it is now, but the write and the notification
                // happen later in the queued action, so the getter keeps returning the old text
                // until that action runs.
                if (_ProgressMessage == value)
                    return;

                MNPlatform.Inst.BeginInvoke(() =>
                    {
                        _ProgressMessage = value;
                        RaisePropertyChanged("ProgressMessage");
                    });
            }
        }

        private bool _IsCancelable;
        public bool IsCancelable
        {
            get
            {
                return _IsCancelable;
            }

            set
            {
                if (_IsCancelable == value)
                    return;

                // Same deferred pattern as ProgressMessage: reads return the old value until the
                // queued action has run.
                MNPlatform.Inst.BeginInvoke(() =>
                    {
                        _IsCancelable = value;
                        RaisePropertyChanged("IsCancelable");
                    });
            }
        }

        private Action _CancelClicked;

        public RelayCommand CancelCommand { get; set; }


        private void OnCancelCommand()
        {
            // Null-conditional call, so a cancel before SetCancelClicked or after Destroy does
            // nothing.
            _CancelClicked?.Invoke();
        }

        //events
        public System.Action ProgressVisibilityChanged;

        public void SetCancelClicked(Action cancelClicked)
        {
            _CancelClicked = cancelClicked;
        }

        public void InvokeFinished(Action<object> invokable, object param)
        {
            // Queues the callback with its argument through the platform instead of calling it
            // directly.
            MNPlatform.Inst.BeginInvokeWithParam(invokable, param);
        }

        #region messageboxes
        ProgressMessageBoxHelper _ProgressMessageBoxHelper;

        public bool ShowYesNoQuestion(string title, string question)
        {
            return _ProgressMessageBoxHelper.ShowYesNoQuestion(title, question);
        }
        public bool ShowYesNoQuestion(string title, string question, object owner)
        {
            // Supplies true for playSound and goes through the four-argument overload.
            return ShowYesNoQuestion(title, question, owner, true);
        }

        public bool ShowYesNoQuestion(string title, string question, object owner, bool playSound)
        {
            return _ProgressMessageBoxHelper.ShowYesNoQuestion(title, question, owner, playSound);
        }

        public bool ShowOKCancelQuestion(string title, string question)
        {
            return _ProgressMessageBoxHelper.ShowOKCancelQuestion(title, question);
        }

        public bool ShowOKCancelQuestion(string title, string question, object owner)
        {
            return _ProgressMessageBoxHelper.ShowOKCancelQuestion(title, question, owner);
        }

        public void ShowWarning(string warning)
        {
            _ProgressMessageBoxHelper.ShowWarning(warning);
        }

        public void ShowWarning(string warning, object owner)
        {
            _ProgressMessageBoxHelper.ShowWarning(warning, owner);
        }

        public void ShowError(Exception ex, object owner)
        {
            _ProgressMessageBoxHelper.ShowError(ex, owner);
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction)
        {
            return _ProgressMessageBoxHelper.ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction);
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, object owner)
        {
            return _ProgressMessageBoxHelper.ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction, owner);
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons)
        {
            return _ProgressMessageBoxHelper.ShowQuestionWithButtons(title, question, buttons);
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, object owner)
        {
            return _ProgressMessageBoxHelper.ShowQuestionWithButtons(title, question, buttons, owner);
        }

        public void Show(string title, string text)
        {
            _ProgressMessageBoxHelper.Show(title, text);
        }

        public void ShowModalDialog(Action<Action> showAction)
        {
            _ProgressMessageBoxHelper.ShowModalDialog(showAction);
        }

        #endregion //messageboxes

        public void CheckConfigurationIsProper(bool isOfflineAdminEnabled)
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            ProgressVisibilityChanged = null;

            // This goes through the setter, so if the message is not already null the clearing is
            // queued through BeginInvoke and can run after Destroy returns.
            ProgressMessage = null;

            _CancelClicked = null;

            CancelCommand = null;

            // The null check means the helper is destroyed only once, even if Destroy is called
            // again.
            if (_ProgressMessageBoxHelper != null)
            {
                _ProgressMessageBoxHelper.Destroy();

                _ProgressMessageBoxHelper = null;
            }
        }
    }
}
