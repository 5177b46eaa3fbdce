/*
 * Two call paths: license-server calls return a string and the other calls return a StreamReader;
 * each path has its own reset method.
 */
#region Imports

using AldeLin.WebService.Caller;
using System;

#endregion Imports

namespace AldeLin.WebService
{
    public interface IHttpCaller
    {
        string CallLicenseServer(String url, String action, String envelope, int timeout, ServerCallType callType);
        System.IO.StreamReader CallSoapReader(String url, String action, String envelope, NTLMCredential credential, int timeout, String o365Token, ServerCallType callType);
        void ResetLicenseCaller();
        void ResetSoapCaller();
    }
}
