/*
 * Shows question dialogs as blocking modal forms and reports the chosen button to the caller's
 * callback. Closing a box from code and resizing are not supported here.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;
using AldeLin.Pages;
using AldeLin.Utils.CustomMessageBox;
using AldeLin.Utils.Modal;

namespace AldeLin.Utils
{
    public class MessageBoxHelper : MessageBoxHelperBase
    {

        public override PagesController PagesController { set { } }

        protected override object ShowQuestionWithButtonsReal(string id, string title, string message, ModalDialogButton[] buttons, Action<int, bool> finishedAction, object owner, string checkBoxText, bool scrollable)
        {
            _IsDisplayed = true;
            // The dialog is always shown without an owner form, whatever the caller passed in.
            owner = null;
            bool checkBoxValue;
            DialogResult res;
            try
            {
                res = MessageBoxForm.Show(owner as Form, message, title, buttons, checkBoxText, out checkBoxValue);
            }
            finally
            {
                // The flag is reset in finally so it clears even if showing the form throws.
                _IsDisplayed = false;
            }
            // Runs only after the form closes and receives the button index and checkbox state; if
            // Show threw, the callback is never called.
            finishedAction(MessageBoxForm.ConvertDialogResultToIndex(res), checkBoxValue);
            return null;
        }

        public override bool CloseMessageBox(ControllerBase controller, bool withAccept)
        {
            // Always reports that no message box was closed.
            return false;
        }

        public override void Resize()
        {
        }
    }
}
