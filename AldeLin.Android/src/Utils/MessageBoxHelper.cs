using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AldeLin.Pages;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.Utils
{
    /// <summary>
    /// Android message boxes: a modal dialog in message box style whose content is the text (and
    /// the check box); each button reports its index and the check box state.
    /// </summary>
    public class MessageBoxHelper : MessageBoxHelperBase
    {
        public override PagesController PagesController { set { } }

        /// <summary>
        /// Runs the work on the UI thread and completes when it has finished there.
        /// </summary>
        public static Task RunOnMainThreadAsync(Func<Task> action)
        {
            return Device.InvokeOnMainThreadAsync(action);
        }

        protected override object ShowQuestionWithButtonsReal(string id, string title, string question, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, bool scrollable)
        {
            var vm = new MessageBoxWithCheckboxViewModel(title, ReplaceNewLine(question ?? ""), checkBoxText, false, scrollable);
            var controller = new MessageBoxController(vm);
            var dialogButtons = new List<ModalDialogButton>();
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                dialogButtons.Add(new ModalDialogButtonText(buttons[i].Text, buttons[i].Type, rect =>
                {
                    _IsDisplayed = _DisplayedObjects.Count > 1;
                    finishedAction(index, vm.IsChecked);
                }, null));
            }

            _IsDisplayed = true;
            // A box closed without a button (Back) answers as its deny button (else its last), so it is finished too.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, title, controller, dialogButtons, ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue,
                byButton => { if (!byButton) (ModalDialogButtonListHelper.GetDenyButton(dialogButtons) ?? dialogButtons[dialogButtons.Count - 1]).Action(null); }, true);
            return controller;
        }

        public override bool CloseMessageBox(ControllerBase controller, bool withAccept)
        {
            return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(controller, withAccept);
        }

        public override void Resize()
        {
        }
    }
}
