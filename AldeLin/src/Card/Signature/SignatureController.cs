/*
 * Gives the signature view the icon for its clear action at construction, and passes re-show
 * events on to the view.
 */
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.Card.Signature
{
    public class SignatureController : EditorControllerBase
    {
        private ISignatureView _View;

        public SignatureController(ISignatureView view) : base(view)
        {
            this._View = view;
            view.Init(IconFactory.Instance.GetAppImagePath(AppImageType.signature_clear, IconViewType.DialogContent));
        }

        public override void OnReShow()
        {
            _View.OnReShow();
        }
    }
}
