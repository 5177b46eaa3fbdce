/*
 * Performs HTTP calls: license-server calls returning a string, SOAP calls returning a reader with
 * NTLM credentials or an O365 token, and a simple call; license and SOAP callers reset separately.
 */
using System.IO;
using AldeLin.WebService.Caller;

namespace AldeLin.WebService
{
    public interface IHttpCaller
    {
        string CallLicenseServer(HttpCallParams httpCallParams, ServerCallType callType, bool isConnectionReuseDisabled);
        StreamReader CallSoapReader(HttpCallParams httpCallParams, NTLMCredential credential, bool isO365Auth, string o365Token, ServerCallType callType, bool isConnectionReuseDisabled);
        void ResetLicenseCaller();
        void ResetSoapCaller();
        StreamReader CallParamsReaderSimple(HttpCallParams httpCallParams);
    }
}
