/*
 * Opens a full-width modal dialog that hosts a new signature view through a SignatureController.
 * The OK/Cancel button helper receives an action that saves the view's signature to path and then
 * calls savedCallback. CreateSignature returns false as soon as the dialog is shown, before any
 * save runs.
 */
using System;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.Card.Signature
{
    public class ModalSignatureHandler : ISignatureHandler
    {

        public bool CreateSignature(string path, Action savedCallback)
        {
            ISignatureView svm = MNPlatform.Inst.ViewFactory.CreateSignatureView();
            SignatureController controller = new SignatureController(svm);

            Action<MNRect> okAction = (rect) =>
                {
                    svm.SaveSignature(path, savedCallback);
                };

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.SIGNATURE_VIEW_TITLE,
                controller,
                ModalDialogButtonListHelper.GetOKCancelButtons(okAction),
                ModalDialogSize.FullWidth,
                ModalDialogStyle.AldeLinBlue,
                null,
                false);

            return false;
        }
    }
}
