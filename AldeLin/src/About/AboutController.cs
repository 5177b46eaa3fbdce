/*
 * Drives the About screen: the constructor hands the view the app version, the device ID and the
 * button callbacks, and each callback opens the open-source licence dialog, a web page, or a
 * licence-server test. The test runs through BackgroundWorkStarter.
 * TestLicenseServerCallThreadStart does the server call, and TestLicenseServerCallThreadFinished
 * receives any exception it raised. An HtmlException goes to ErrorHelper, any other error becomes
 * a failure message, and no exception means a success box.
 */
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using AldeLin.WebService.Caller;
using System.Text;
using AldeLin.Model.Configuration;
using AldeLin.Utils.Modal;
using AldeLin.WebService.Exceptions;

namespace AldeLin.About
{
    public partial class AboutController : ControllerBase
    {
        IAboutView _View;

        public AboutController(IAboutView view)
            : base(view)
        {
            _View = view;
            var version = MNPlatform.Inst.Version;
            // The flag passed just before the test callback is false only on iOS and true on every
            // other platform type.
            _View.Init(version, DeviceHelper.GetDeviceId(), "10.0", OnWebButtonClicked, OnEmailButtonClicked,
                OnOpenSourceLicenceButtonClicked, OnPrivacyButtonClicked,
                MNPlatform.Inst.PlatformType != MNPlatformType.iOS, OnTestLicenseServerClicked);
        }

        public void OnOpenSourceLicenceButtonClicked()
        {
            OpenSourceLicenseController openSourceLicenceController = new OpenSourceLicenseController(MNPlatform.Inst.ViewFactory.CreateOpenSourceLicenseView());
            // The licence controller reads its text while being constructed, so the dialog gets a
            // view that is already filled.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.TITLE_OPEN_SOURCE_LIC, openSourceLicenceController, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
        }

        public void OnTestLicenseServerClicked()
        {
            // The start method is the work step, which gets the progress view, and the finished
            // method is the completion handler, which gets the exception or null.
            BackgroundWorkStarter.Start(_View, TestLicenseServerCallThreadStart, TestLicenseServerCallThreadFinished);
        }

        void TestLicenseServerCallThreadStart(IProgressView p)
        {
            p.ProgressMessage = Strings.PLEASE_WAIT;
            var licenseInfo = new Model.AldeLinConfiguration.LicenseInfo
            {

                DeviceID = MNPlatform.Inst.GetDeviceId(),
                AldeLinLicenseInfo = new AldeLinLicenseInfo()
                {
                    ActiveDeviceNo = "42"
                }
            };

            // With an active session the check goes through that session's server caller. Without
            // one, an envelope is built and sent by a new LicenseServiceCaller. Neither return
            // value is read, so success means only that no exception was thrown.
            if (SessionManager.Instance != null)
            {
                SessionManager.Instance.ServerCaller.ValidateLicenseInfo(licenseInfo, true);
            }
            else
            {
                string licenseEnvelope = NAVProtocolCallerBase.CreateLicenseEnvelope(licenseInfo, true);
                LicenseServiceCaller caller = new LicenseServiceCaller(false);
                caller.ValidateLicense(licenseEnvelope, ServerCallType.LicenceCheck, true);
            }
        }

        void TestLicenseServerCallThreadFinished(System.Exception ex)
        {
            if (ex != null)
            {
                // HTML error pages are shown by ErrorHelper. Returning here keeps the generic
                // error box from appearing as well.
                if (ex is HtmlException)
                {
                    ErrorHelper.ShowHtmlException((HtmlException)ex, null, this);
                    return;
                }
                // The message is the LICENSE_FAILED text on its own line, followed by the error
                // text.
                var sb = new StringBuilder();
                sb.AppendLine(Strings.LICENSE_FAILED);
                sb.Append(ErrorHelper.GetErrorMessage(ex));

                MNPlatform.Inst.MessageBoxHelper.ShowError(sb.ToString(), null);
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.Show(Strings.TEST_LICENSE_SERVER, Strings.OK_BUTTON_TEXT, null);
        }

        void OnPrivacyButtonClicked()
        {
            // Privacy url
            MNPlatform.Inst.ExtraActionHelper.ShowWebSite("http://vendor.example/privacy");
        }

    }
}
