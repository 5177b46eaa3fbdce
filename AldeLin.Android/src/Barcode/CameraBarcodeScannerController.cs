/*
 * Modal settings for the camera scanner: full screen, no title bar, button bar or title icon, on a
 * transparent background. The button-press callback it receives is ignored.
 */
using System;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Barcode
{
    public class CameraBarcodeScannerController : ControllerWithViewBase, IModalControllerBase
    {
        public CameraBarcodeScannerController(IViewBase view) : base(view)
        {
        }

        public bool IsFullScreen => true;
        public bool IsTitleBarVisible => false;
        public bool IsButtonBarVisible => false;
        public MNColor BackgroundColor => MNColor.TRANSPARENT;
        public string TitleIconPath => null;
        public void SetModalButtonPressed(Action<int, MNRect> pressed)
        {
        }
    }
}
