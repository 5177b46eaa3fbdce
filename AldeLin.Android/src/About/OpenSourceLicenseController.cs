/*
 * Reads the resource file Licences.txt to its end inside the constructor and passes the whole text
 * to the view's Init, so the view is filled as soon as the controller exists.
 */
using System.IO;
using AldeLin.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.About
{
    public class OpenSourceLicenseController : ControllerBase
    {
        private IOpenSourceLicenseView _View;

        public OpenSourceLicenseController(IOpenSourceLicenseView view)
            : base(view)
        {
            _View = view;
            
            string licenseText;
            using (Stream licenseTextStream = MNPlatform.Inst.SystemFileHelper.OpenResourceFile("Licences.txt"))
            {
                var reader = new StreamReader(licenseTextStream);
                licenseText = reader.ReadToEnd();
            }
            _View.Init(licenseText);
        }
    }
}
