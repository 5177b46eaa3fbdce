/*
 * Captures a signature through a full-width modal dialog that contains a signature view and its
 * controller. Pressing OK tells the view to save the drawing to the given path and then call
 * savedCallback; Cancel saves nothing.
 */
using System;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.Card.Signature
{
    public class ModalSignatureHandler : ISignatureHandler
    {
        public bool CreateSignature(string path, Action savedCallback)
        {
            var viewModel = MNPlatform.Inst.ViewFactory.CreateSignatureView();

            var controller = new SignatureController(viewModel);

            // The rectangle argument is ignored; only the path and callback captured from
            // CreateSignature are used.
            Action<AldeLin.ViewModelController.MNRect> okAction = (rect) => {
                viewModel.SaveSignature(path, savedCallback);
            };

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(
                Strings.SIGNATURE_VIEW_TITLE,
                controller,
                ModalDialogButtonListHelper.GetOKCancelButtons(okAction),
                ModalDialogSize.FullWidth,
                ModalDialogStyle.AldeLinBlue,
                null,
                false
            );

            // Returns false after the dialog has been requested; the saved result arrives only
            // through savedCallback.
            return false;
        }
    }
}
