/*
 * Reads the bundled "Licences.txt" resource into one string while being constructed and passes it
 * to the view's Init.
 */
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System.IO;

namespace AldeLin.About
{
    public class OpenSourceLicenseController : ControllerBase
    {
        IOpenSourceLicenseView _View;
        public OpenSourceLicenseController(IOpenSourceLicenseView view)
            : base(view)
        {
            _View = view;
            string openLicenceText;
            // The resource stream is released when the using block ends, after ReadToEnd has
            // already consumed its whole content.
            using (var sr = MNPlatform.Inst.SystemFileHelper.OpenResourceFile("Licences.txt"))
            {
                openLicenceText = new StreamReader(sr).ReadToEnd();
            }
            _View.Init(openLicenceText);
        }
    }
}
