/*
 * Drives the About screen. The constructor passes the view the app version, a device identifier, a
 * fixed string and the button callbacks. It also passes a flag that is false only on iOS. The
 * open-source licence callback builds a licence view and its controller and shows them as a
 * full-height modal dialog with a close button. The privacy callback opens a web page through the
 * platform helper.
 */
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
namespace AldeLin.About
{
    public partial class AboutController : ControllerBase
    {
        private IAboutView _View;

        public AboutController(IAboutView view) : base(view)
        {
            _View = view;            
            string currentVersion = MNPlatform.Inst.Version;
            _View.Init(currentVersion, DeviceHelper.GetDeviceId(), "4.10", OnWebButtonClicked, OnEmailButtonClicked, () => { OnOpenSourceLicenceButtonClicked(); },
                () => { OnPrivacyButtonClicked(); }, (MNPlatform.Inst.PlatformType != MNPlatformType.iOS));
        }

        public void OnOpenSourceLicenceButtonClicked()
        {
            IOpenSourceLicenseView openSourceView = MNPlatform.Inst.ViewFactory.CreateOpenSourceLicenseView();
            OpenSourceLicenseController controller = new OpenSourceLicenseController(openSourceView);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.TITLE_OPEN_SOURCE_LIC, controller, 
                ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
        }

        private void OnPrivacyButtonClicked()
        {
            MNPlatform.Inst.ExtraActionHelper.ShowWebSite("http://vendor.example/privacy");
        }
    }
}
