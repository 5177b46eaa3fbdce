/*
 * Supplies the app's message-box API on top of a single abstract display method. The error,
 * warning, plain, yes/no, OK/cancel and checkbox overloads each choose a title, a button array and
 * a callback adapter, then call the private ShowQuestionWithButtons. That method logs the texts,
 * turns literal "\n" sequences in the question into real line breaks, and hands a wrapping
 * callback to ShowQuestionWithButtonsReal, which derived classes implement. When a box closes, the
 * wrapper logs the pressed button and the checkbox state before it calls the caller's action.
 * Results come back only through these callbacks, as a button index where 0 is the first button,
 * plus the checkbox state.
 */
using System;
using System.Collections.Generic;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.Web;
using AldeLin.ClientApp;

namespace AldeLin.Utils
{
    public interface IMessageBoxHelper : IAldeLinListener<MessageBoxState>
    {
        PagesController PagesController { set;  }
        bool IsDisplayed { get; }
        bool CloseMessageBox(ControllerBase controller, bool withAccept);
        void Resize();
        void ShowError(string error, Action finishedAction);
        void ShowError(string error, Action finishedAction, object owner);
        void ShowWarning(string warning, Action finishedAction);
        void ShowWarning(string warning, Action finishedAction, object owner);
        void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction);
        void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction, object owner);
        void Show(string title, string text, Action finishedAction);
        void Show(string title, string text, Action finishedAction, object owner);
        void ShowYesNoQuestion(string question, Action<bool> finishedAction);
        void ShowYesNoQuestion(string question, Action<bool> finishedAction, object owner);
        void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction);
        void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction, object owner);
        void ShowOKCancelQuestion(string title, string question, Action<bool> finishedAction, object owner);
		void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction);
		void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction, object owner);
		void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction);
		void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction);
		void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner);
		void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText);
		MessageBoxState GetState();
		void Show(MessageBoxState state);
    }

    /// <summary>
    /// Derived classes supply PagesController, CloseMessageBox, Resize and the actual display.
    /// Calls reach that display through the public overloads below.
    /// </summary>
    public abstract class MessageBoxHelperBase : IMessageBoxHelper
    {
        /// <summary>
        /// Nothing in this class assigns this field, so IsDisplayed reports only what derived
        /// classes write here.
        /// </summary>
        protected bool _IsDisplayed;

        public abstract PagesController PagesController { set;  }
        public bool IsDisplayed { get { return _IsDisplayed; } }

        public abstract bool CloseMessageBox(ControllerBase controller, bool withAccept);
        public abstract void Resize();

        public void ShowError(string error, Action finishedAction)
        {
			ShowError(error, finishedAction, null);
		}

		/// <summary>
		/// Shows the error text under the error title with a single OK button. The caller's action
		/// gets no result because there is nothing to choose.
		/// </summary>
		public void ShowError(string error, Action finishedAction, object owner)
        {
            Show(Strings.ERROR_TITLE, error, finishedAction, owner);
        }

        public void ShowWarning(string warning, Action finishedAction)
        {
			ShowWarning(warning, finishedAction, null);
        }

		public void ShowWarning(string warning, Action finishedAction, object owner)
        {
            Show(Strings.WARNING_TITLE, warning, finishedAction, owner);
        }

        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction)
        {
            ShowWarningWithCheckBox(warning, checkBoxText, finishedAction, null);
        }

        /// <summary>
        /// With only an OK button, the pressed index carries no information, so the caller learns
        /// only whether the box was checked. A null finishedAction is allowed.
        /// </summary>
        public void ShowWarningWithCheckBox(string warning, string checkBoxText, Action<bool> finishedAction, object owner)
        {
            ShowQuestionWithButtons(Strings.WARNING_TITLE, warning, new ModalDialogButton[] {new ModalDialogButtonText(ModalDialogButtonType.OK)}, (index, check) => {
				if(finishedAction != null)
				{
					finishedAction(check);
				}
            }, owner, checkBoxText);
		}

        public void Show(string title, string text, Action finishedAction)
        {
			Show(title, text, finishedAction, null);
        }

        /// <summary>
        /// All plain messages, including errors and warnings, pass through this virtual method, so
        /// an override changes them all. The index and checkbox values are dropped, and a null
        /// finishedAction is allowed.
        /// </summary>
        public virtual void Show(string title, string text, Action finishedAction, object owner)
        {
            ShowQuestionWithButtons(title, text, new ModalDialogButton[] { new ModalDialogButtonText(ModalDialogButtonType.OK) }, (i, b) => {
			  if(finishedAction != null)
			  {
				finishedAction();
			  }
		    }, owner);
        }

		public void ShowYesNoQuestion(string question, Action<bool> finishedAction)
        {
            ShowYesNoQuestion(question, finishedAction, null);
        }

        /// <summary>
        /// A yes/no question without a title is shown under the warning title.
        /// </summary>
        public void ShowYesNoQuestion(string question, Action<bool> finishedAction, object owner)
        {
            ShowYesNoQuestion(Strings.WARNING_TITLE, question, finishedAction, owner);
        }
            
        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction)
        {
            ShowYesNoQuestion(title, question, finishedAction, null);
        }

        public void ShowYesNoQuestion(string title, string question, Action<bool> finishedAction, object owner)
        {
            ShowQuestionMessage(title, question, Strings.YES_BUTTON_TEXT, Strings.NO_BUTTON_TEXT, true, finishedAction, owner);
        }

        /// <summary>
        /// The positive button is placed first and the negative one second, so the caller gets true
        /// only for index 0. For example, pressing No gives index 1, which becomes false. Unlike
        /// the plain-message paths, this adapter calls finishedAction without checking it for null.
        /// </summary>
        private void ShowQuestionMessage(string title, string message, string posButtonMessage, string negButtonMessage, bool negButtonIsDefault, Action<bool> finishedAction, object owner)
        {
            ShowQuestionWithButtons(title, message, new ModalDialogButton[] { new ModalDialogButtonText(posButtonMessage, null), new ModalDialogButtonText(negButtonMessage, null) }, (index, isChecked) => {
                  finishedAction(index == 0);
            }, owner);
        }

		/// <summary>
		/// OK sits at index 0 and Cancel at index 1, so OK maps to true.
		/// </summary>
		public void ShowOKCancelQuestion(string title, string question, Action<bool> finishedAction, object owner)
        {
            ShowQuestionMessage(title, question, Strings.OK_BUTTON_TEXT, Strings.CANCEL_BUTTON_TEXT, true, finishedAction, owner);
        }

        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction)
        {
            ShowQuestionWithCheckbox(title, question, checkBoxText, isOkCancel, resultAction, null);
        }

        /// <summary>
        /// Button order is OK then Cancel, or Yes then No, so index 0 is always the positive
        /// answer.
        /// </summary>
        public void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, Action<bool, bool> resultAction, object owner)
        {

            var buttons = new List<ModalDialogButton>();
            if(isOkCancel)
            {
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.OK));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel));
            }
            else
            {
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Yes));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.No));
            }
            // In OK/Cancel mode, resultAction runs only for OK, so pressing Cancel with the box
            // checked produces no callback at all. In Yes/No mode it runs for both buttons; for
            // example, pressing No with the box checked gives resultAction(false, true).
            Action<int, bool> action = (index, isChecked) => {
                if(isOkCancel)
                {
                    if(index == 0)
                    {
                        resultAction(true, isChecked);
                    }
                }
                else
                {
                    resultAction(index == 0, isChecked);
                }
            };
            ShowQuestionWithButtons(title, question, buttons.ToArray(), action, owner, checkBoxText);
        }

        /// <summary>
        /// This is the only public overload that passes a dialog id; the owner and checkbox text
        /// are null.
        /// </summary>
        public void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction)
        {
			ShowQuestionWithButtons(id, title, question, buttons, finishedAction, null, null);
		}

		public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction)
        {
			ShowQuestionWithButtons(title, question, buttons, finishedAction, null, null);
		}

		public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner)
        {
			ShowQuestionWithButtons(title, question, buttons, finishedAction, owner, null);
		}

		/// <summary>
		/// Each overload without an id funnels through here with a null id.
		/// </summary>
		public void ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText)
        {
			ShowQuestionWithButtons(null, title, question, buttons, finishedAction, owner, checkBoxText);
        }

		/// <summary>
		/// Every public path ends here, so logging and newline handling apply to every box this
		/// class shows.
		/// </summary>
		private void ShowQuestionWithButtons(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText)
        {
            LogTexts(title, question);
            // An empty or null checkbox text means no checkbox. The flag is captured by the close
            // callback, so the checkbox state is logged only when one was requested.
            bool hasCheckBox = !string.IsNullOrEmpty(checkBoxText);
            if(hasCheckBox)
            {
                Trace.LogInfo("[::]  check box text: {0}", checkBoxText);
            }
            // Only the question has its newlines replaced; the title is passed unchanged. Because
            // ReplaceNewLine calls Replace on the question, a null question throws here even
            // though LogTexts accepted it.
            ShowQuestionWithButtonsReal(id, title, ReplaceNewLine(question), buttons, (index, isChecked) => {
                      // The display implementation has to report an index that lies within the
                      // buttons array, or this lookup throws before the caller's action runs.
                      Trace.LogInfo("[::] Message box closed with \"{0}\"", buttons[index].Text);
                      if(hasCheckBox)
                      {
                          Trace.LogInfo("[::]  check box checked: {0}", isChecked.ToString());
                      }
                      if (finishedAction != null)
                      {
                          finishedAction(index, isChecked);
                      }
            }, owner, checkBoxText);
        }

        /// <summary>
        /// Implementations display the box and call finishedAction with the pressed button's index
        /// and the checkbox state. The id, owner and checkbox text are passed straight through.
        /// </summary>
        protected abstract void ShowQuestionWithButtonsReal(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText);

        public MessageBoxState GetState()
        {
            return null;
        }

        public void Show(MessageBoxState state)
        {
        }

        #region Utils
        protected void LogTexts(string title, string text)
        {
             // Null texts are logged as empty strings, so logging never fails on a missing title
             // or text.
             Trace.LogInfo("[::] Show message box: {0} - {1}", title ?? "", text ?? "");
        }

        protected string ReplaceNewLine(string s)
        {
            // Converts the two-character sequence backslash plus n into a real line break. For
            // example, text stored as Line1\nLine2 is shown on two lines; a null argument throws.
            return s.Replace("\\n", "\n");
        }
        #endregion

        /// <summary>
        /// Does nothing in the base class; derived classes may override it.
        /// </summary>
        public virtual void Destroy()
        {
        }
    }
}
