/*
 * Shows message boxes: errors, warnings, plain title and text messages, yes/no and OK/Cancel
 * questions, questions with a checkbox, and questions with custom buttons. Every show method
 * returns void, so answers reach the caller only through its finishedAction or resultAction
 * callback. Most kinds have overloads adding an owner object and a playSound flag. Besides
 * showing, it reports whether a box is displayed, captures and restores a MessageBoxState, closes,
 * resizes and destroys boxes, and returns the topmost object.
 */
using AldeLin.Pages;
using AldeLin.State;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Utils
{
    public interface IMessageBoxHelper
    {
        /// <summary>
        /// Error, warning and plain overloads grow by appending a finishedAction and then an owner
        /// object.
        /// </summary>
        void ShowError(string error);
        void ShowError(string error, System.Action finishedAction);
        void ShowError(string error, System.Action finishedAction, object owner);

        void ShowWarning(string warning);
        void ShowWarning(string warning, System.Action finishedAction);
        void ShowWarning(string warning, System.Action finishedAction, object owner);
        /// <summary>
        /// The only overload taking isScrollable, it also combines custom buttons, owner and
        /// playSound for a warning.
        /// </summary>
        void ShowWarning(string warning, System.Action finishedAction, ModalDialogButton[] buttons, object owner, bool playSound, bool isScrollable);
        /// <summary>
        /// The checkbox variant's callback takes a bool instead of a plain Action.
        /// </summary>
        void ShowWarningWithCheckBox(string warning, string checkBoxText, System.Action<bool> finishedAction);
        void ShowWarningWithCheckBox(string warning, string checkBoxText, System.Action<bool> finishedAction, object owner);
        
        void Show(string title, string text);
        void Show(string title, string text, System.Action finishedAction);
        void Show(string title, string text, System.Action finishedAction, object owner);

        /// <summary>
        /// Questions report through an Action of bool; overloads add a title, an owner, or both.
        /// </summary>
        void ShowYesNoQuestion(string question, System.Action<bool> finishedAction);
        void ShowYesNoQuestion(string question, System.Action<bool> finishedAction, object owner);
        void ShowYesNoQuestion(string title, string question, System.Action<bool> finishedAction);
        void ShowYesNoQuestion(string title, string question, System.Action<bool> finishedAction, object owner);

        /// <summary>
        /// OK/Cancel exists only with title, question and owner, plus a playSound form below.
        /// </summary>
        void ShowOKCancelQuestion(string title, string question, System.Action<bool> finishedAction, object owner);

        /// <summary>
        /// Here the callback takes two bools, one more than the plain question callbacks.
        /// </summary>
        void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, System.Action<bool, bool> resultAction);
        void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, System.Action<bool, bool> resultAction, object owner);

        /// <summary>
        /// Custom buttons arrive as a ModalDialogButton array and the callback takes an int and a
        /// bool; one overload leads with a string id, another ends with checkBoxText.
        /// </summary>
        void ShowQuestionWithButtons(string id, string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, object owner);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, object owner, string checkBoxText);

        /// <summary>
        /// From here most shapes above repeat, each with a trailing playSound flag.
        /// </summary>
        void ShowError(string error, System.Action finishedAction, bool playSound);
        void ShowError(string error, System.Action finishedAction, object owner, bool playSound);

        void ShowWarning(string warning, System.Action finishedAction, bool playSound);
        void ShowWarning(string warning, System.Action finishedAction, object owner, bool playSound);
        void ShowWarningWithCheckBox(string warning, string checkBoxText, System.Action<bool> finishedAction, bool playSound);
        void ShowWarningWithCheckBox(string warning, string checkBoxText, System.Action<bool> finishedAction, object owner, bool playSound);

        void Show(string title, string text, System.Action finishedAction, bool playSound);
        void Show(string title, string text, System.Action finishedAction, object owner, bool playSound);

        void ShowYesNoQuestion(string question, System.Action<bool> finishedAction, bool playSound);
        void ShowYesNoQuestion(string question, System.Action<bool> finishedAction, object owner, bool playSound);
        void ShowYesNoQuestion(string title, string question, System.Action<bool> finishedAction, bool playSound);
        void ShowYesNoQuestion(string title, string question, System.Action<bool> finishedAction, object owner, bool playSound);

        void ShowOKCancelQuestion(string title, string question, System.Action<bool> finishedAction, object owner, bool playSound);

        void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, System.Action<bool, bool> resultAction, bool playSound);
        void ShowQuestionWithCheckbox(string title, string question, string checkBoxText, bool isOkCancel, System.Action<bool, bool> resultAction, object owner, bool playSound);

        void ShowQuestionWithButtons(string id, string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, bool playSound);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, bool playSound);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, object owner, bool playSound);
        void ShowQuestionWithButtons(string title, string message, ModalDialogButton[] buttons, System.Action<int, bool> finishedAction, object owner, string checkBoxText, bool playSound);

        /// <summary>
        /// IsDisplayed can only be read, while PagesController is write-only here.
        /// </summary>
        bool IsDisplayed { get; }
        PagesController PagesController { set; }

        /// <summary>
        /// GetState and Show(MessageBoxState) let a caller capture the current box and display it
        /// again from that state.
        /// </summary>
        MessageBoxState GetState();
        void Show(MessageBoxState state);

        void CloseMessageBox();
        /// <summary>
        /// Unlike the parameterless close, this one takes a controller and withAccept and returns a
        /// bool.
        /// </summary>
        bool CloseMessageBox(ControllerBase controller, bool withAccept);

        void Resize();

        object GetTopMost();

        void Destroy();
    }
}
