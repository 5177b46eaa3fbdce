/*
 * A closeable modal dialog. Init sets the title, buttons and content view, and the dialog is then
 * shown with ShowDialog, which returns its result, or with Show.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace AldeLin.Utils.Modal
{
    public interface IModalDialog : ICloseableDialog
    {
        void Init(string title, IList<ModalDialogButton> buttons, IViewBase contentView);
        DialogResult ShowDialog();
        void Show();
    }
}
