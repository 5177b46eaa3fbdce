using AldeLin.Utils.Modal;
using System;

namespace AldeLin
{
    /// <summary>
    /// View that can show progress and modal dialogs; the question methods return the user's answer
    /// as their result.
    /// </summary>
    public interface IProgressView : IViewBase
    {
        bool IsProgressVisible { get; set; }

        string ProgressMessage { get; set; }

        bool IsCancelable { get; set; }

        /// <summary>
        /// Registers the action to run when the user cancels; it only matters while IsCancelable is
        /// true.
        /// </summary>
        void SetCancelClicked(Action cancelClicked);

        bool IsBackgroundWorkerFinished { get; set; }

        /// <summary>
        /// Hands a completion action and its argument to the view, which decides where and when the
        /// action runs.
        /// </summary>
        void InvokeFinished(Action<object> invokable, object param);

        void Show(string title, string text);

        bool ShowYesNoQuestion(string title, string question);

        bool ShowYesNoQuestion(String title, String question, Object owner);

        bool ShowYesNoQuestion(String title, String question, Object owner, bool playSound);

        bool ShowOKCancelQuestion(string title, string question);

        bool ShowOKCancelQuestion(String title, String question, Object owner);

        void ShowWarning(string warning);

        void ShowWarning(String warning, Object owner);

        void ShowError(Exception ex, Object owner);

        /// <summary>
        /// resultAction receives two booleans, the answer and the checkbox state; the method also
        /// returns a bool itself.
        /// </summary>
        bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction);

        bool ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, Object owner);

        /// <summary>
        /// Displays a question dialog, which has the given buttons.
        /// </summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="question">The question of the dialog</param>
        /// <param name="buttons">An array of buttons. The arrays' index is the same as the returned index.</param>
        int ShowQuestionWithButtons(string title, String question, ModalDialogButton[] buttons);
        /// <summary>
        /// Same as above with an owner; the returned int indexes into buttons.
        /// </summary>
        int ShowQuestionWithButtons(string title, String question, ModalDialogButton[] buttons, Object owner);
        void CheckConfigurationIsProper(bool isOfflineAdminEnabled);

        /// <summary>
        /// showAction is given an Action, which the caller invokes when the dialog is done.
        /// </summary>
        void ShowModalDialog(Action<Action> showAction);
    }
}
