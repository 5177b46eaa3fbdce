/*
 * Posts a prepared request envelope with a fixed action to a fixed license endpoint through the
 * platform HTTP caller, with a 120-second timeout. Any exception is converted by
 * AldeLinServiceCaller.ConvertWebException and then rethrown.
 */
using System;

namespace AldeLin.WebService.Caller
{
    public class LicenseServiceCaller
    {
        private const int TIME_OUT_SEC = 120;

        private const string URL = "http://license.example/AldeLin/AldeLinService.svc";
        private const string ACTION = "http://tempuri.org/IAldeLinService/validateLicense3";

        public void ValidateLicense(string envelope, ServerCallType callType)
        {
            try
            {
                Utils.MNPlatform.Inst.HttpCaller.CallLicenseServer(URL, ACTION,
                    envelope, TIME_OUT_SEC, callType);
            }
            catch (Exception e)
            {
                // false is the second argument here, and the converted exception is what gets
                // thrown.
                throw AldeLinServiceCaller.ConvertWebException(e, false);
            }
        }
    }
}
