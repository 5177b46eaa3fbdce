/*
 * Lets background work drive the UI through one control, so that calls from a worker thread run on
 * that control's thread. Progress visibility, message updates and InvokeFinished are posted with
 * BeginInvoke and do not wait. The dialog methods use Invoke, block until the dialog code returns,
 * and return the answer captured by its callback. A single static ProgressForm is shared by every
 * instance and created on first use. Destroy drops the control, so it must be the last call.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using System;
using System.Windows.Forms;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public class ProgressBaseHelper
    {
        /// <summary>
        /// Every UI call is marshalled through this control's thread.
        /// </summary>
        Control _InvokeControl;
        /// <summary>
        /// Holds the requested state. When the change is posted, this flag is already updated
        /// before the form is actually shown or hidden.
        /// </summary>
        bool _IsProgressVisible;

        public ProgressBaseHelper(Control invokeControl)
        {
            _InvokeControl = invokeControl;
        }

        public bool IsProgressVisible
        {
            get { return _IsProgressVisible; }
            set
            {
                // Setting the same value again does nothing, so Show or Hide is not queued twice.
                if (_IsProgressVisible == value)
                {
                    return;
                }
                _IsProgressVisible = value;
                if (_InvokeControl.InvokeRequired)
                {
                    if (_IsProgressVisible)
                    {
                        // BeginInvoke returns at once; the form appears later, on the control's
                        // thread.
                        _InvokeControl.BeginInvoke(new Action(() => GetProgressForm().Show()));
                    }
                    else
                    {
                        _InvokeControl.BeginInvoke(new Action(() => GetProgressForm().Hide()));
                    }
                }
                else
                {
                    if (_IsProgressVisible)
                    {
                        GetProgressForm().Show();
                    }
                    else
                    {
                        GetProgressForm().Hide();
                    }
                }
            }
        }

        public string ProgressMessage
        {
            // The message is only pushed to the form and never stored, so the getter always
            // returns an empty string.
            get { return string.Empty; }
            set 
            {
                if (_InvokeControl.InvokeRequired)
                {
                    // The value is passed as the invoke argument, and the lambda receives it as
                    // message.
                    _InvokeControl.BeginInvoke(new Action<string>(message => GetProgressForm().SetMessage(message)), value);
                }
                else
                {
                    GetProgressForm().SetMessage(value);
                }
            }
        }

        public void InvokeFinished(Action<object> invokable, object param)
        {
            if (_InvokeControl.InvokeRequired)
            {
                // The work is posted rather than waited for, so the worker goes on before
                // invokable runs.
                _InvokeControl.BeginInvoke(invokable, param);
            }
            else
            {
                // On the UI thread already, so invokable runs before this method returns.
                invokable(param);
            }
        }

        public bool ShowYesNoQuestion(string title, string question)
        {
            return ShowYesNoQuestion(title, question, null);
        }

        public bool ShowYesNoQuestion(string title, string question, object owner)
        {
            // Invoke blocks until the lambda returns. result is read right after the helper
            // returns, so it holds the user's answer only if the callback ran by then; otherwise
            // it is false.
            return (bool)_InvokeControl.Invoke(new Func<bool>(
                () => 
                {
                    bool result = false;
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                        title, 
                        question, 
                        yes => result = yes, 
                        owner);
                    return result;
                }));
        }

        public bool ShowOKCancelQuestion(string title, string question)
        {
            return ShowOKCancelQuestion(title, question, null);
        }

        public bool ShowOKCancelQuestion(string title, string question, object owner)
        {
            return (bool)_InvokeControl.Invoke(new Func<bool>(
                () =>
                {
                    bool result = false;
                    MNPlatform.Inst.MessageBoxHelper.ShowOKCancelQuestion(
                        title,
                        question,
                        yes => result = yes,
                        owner);
                    return result;
                }));
        }

        public void ShowWarning(string warning)
        {
            ShowWarning(warning, null);
        }

        public void ShowWarning(string warning, object owner)
        {
            _InvokeControl.Invoke(new Action(
                () => MNPlatform.Inst.MessageBoxHelper.ShowWarning(warning, null, owner)));
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction)
        {
            return ShowQuestionWithCheckbox(title, question, checkBoxText, resultAction, null);
        }

        public bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, object owner)
        {
            return (bool)_InvokeControl.Invoke(new Func<bool>(
                () =>
                {
                    // result carries ok; resultAction also receives the checkbox state, and it
                    // runs on the UI thread.
                    bool result = false;
                    MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(
                        title,
                        question,
                        checkBoxText, 
                        false,
                        (ok, isChecked) =>
                        {
                            result = ok;
                            if (resultAction != null)
                            {
                                resultAction(ok, isChecked);
                            }
                        },
                        owner);
                    return result;
                }));
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons)
        {
            return ShowQuestionWithButtons(title, question, buttons, null);
        }

        public int ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, object owner)
        {
            return (int)_InvokeControl.Invoke(new Func<int>(
               () =>
               {
                   // Stays -1 if no button callback runs before the helper returns. The checkbox
                   // value from the callback is ignored.
                   int result = -1;
                   MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(
                       title,
                       question,
                       buttons,
                       (index, isChecked) => result = index,
                       owner);
                   return result;
               }));
        }

        /// <summary>
        /// Works like the overload with an owner and also passes playSound to the message box
        /// helper.
        /// </summary>
        public bool ShowYesNoQuestion(string title, string question, object owner, bool playSound)
        {
            return (bool)_InvokeControl.Invoke(new Func<bool>(
                () =>
                {
                    bool result = false;
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(title, question, yes => result = yes, owner, playSound);
                    return result;
                }));
        }

        public void ShowError(Exception ex, object owner)
        {
            // ErrorHelper turns the exception into message text, and the caller waits until the
            // error box returns.
            _InvokeControl.Invoke(new Action(
                () => MNPlatform.Inst.MessageBoxHelper.ShowError(ErrorHelper.GetErrorMessage(ex).ToString(), null, owner)));
        }

        /// <summary>
        /// Off the UI thread the caller waits until the dialog calls the close callback it is given.
        /// </summary>
        public void ShowModalDialog(Action<Action> showAction)
        {
            var closed = new System.Threading.ManualResetEvent(false);
            // Checked before Invoke. On the UI thread the call returns without waiting, since
            // blocking there would keep the dialog from ever signalling.
            bool wait = _InvokeControl.InvokeRequired;
            // showAction receives a callback that signals closed. The dialog must call it, or a
            // caller on a worker thread waits forever.
            _InvokeControl.Invoke(new Action(() => showAction(() => closed.Set())));
            if (wait)
            {
                closed.WaitOne();
            }
        }

        public void Show(string title, string text)
        {
            _InvokeControl.Invoke(new Action(
                () => 
                {
                    MNPlatform.Inst.MessageBoxHelper.Show(title, text, null);
                }));
        }

        /// <summary>
        /// Key events are not handled here: the setter stores nothing and HandleKeyEvent always
        /// returns false.
        /// </summary>
        public void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
        }

        public bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return false;
        }

        public void Destroy()
        {
            _InvokeControl = null;
        }

        /// <summary>
        /// Static, so every helper instance shows and hides the same form.
        /// </summary>
        static ProgressForm ProgressForm;

        /// <summary>
        /// Creates the shared form on first use, on the thread that makes that call.
        /// </summary>
        private static ProgressForm GetProgressForm()
        {
            if (ProgressForm == null)
            {
                ProgressForm = new ProgressForm();
            }
            return ProgressForm;
        }

        /// <summary>
        /// Runs on the calling thread and creates the shared form if it does not exist yet.
        /// </summary>
        internal void ApplyColors()
        {
            GetProgressForm().ApplyColors();
        }
    }
}
