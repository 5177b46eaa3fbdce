/*
 * View contract for the about screen. One Init call passes the version texts and the callbacks its
 * buttons invoke.
 */
using System;

namespace AldeLin.About
{
    public interface IAboutView : IProgressView
    {
        void Init(string appVersion, string deviceID, string schemaVersion, System.Action webClicked, System.Action emailClicked, System.Action openSourceLicenceClicked, System.Action privacyButtonCLickedAction, bool displayWebAndEmail, System.Action licenseServerCheckAction);
    }
}
