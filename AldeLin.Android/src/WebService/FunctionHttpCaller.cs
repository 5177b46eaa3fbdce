/*
 * Adapts plain delegates to IHttpCaller, so callers can supply license-server and SOAP request
 * functions without writing a class. Each explicit interface method forwards its arguments
 * unchanged to the delegate property of the same name. The setters are private, so the delegates
 * cannot change after construction, and the reset actions are optional.
 */
using System;
using System.IO;
using AldeLin.WebService.Caller;

namespace AldeLin.WebService
{
    public class FunctionHttpCaller : IHttpCaller
    {
        public Func<string, string, string, int, ServerCallType, string> CallLicenseServer { get; private set; }
        public Func<string, string, string, NTLMCredential, int, string, ServerCallType, StreamReader> CallSoapReader { get; private set; }
        public Action ResetLicenseCaller { get; private set; }
        public Action ResetSoapCaller { get; private set; }

        /// <summary>
        /// Chains to the full constructor with null reset actions, which makes both reset calls do
        /// nothing.
        /// </summary>
        public FunctionHttpCaller(Func<string, string, string, int, ServerCallType, string> callLicenseServer, Func<string, string, string, NTLMCredential, int, string, ServerCallType, StreamReader> callSoapReader)
            : this(callLicenseServer, callSoapReader, null, null)
        {
            CallLicenseServer = callLicenseServer;
            CallSoapReader = callSoapReader;
        }

        public FunctionHttpCaller(Func<string, string, string, int, ServerCallType, string> callLicenseServer, 
            Func<string, string, string, NTLMCredential, int, string, ServerCallType, StreamReader> callSoapReader, 
            Action resetLicenseCaller, 
            Action resetSoapCaller)
        {
            CallLicenseServer = callLicenseServer;
            CallSoapReader = callSoapReader;
            ResetLicenseCaller = resetLicenseCaller;
            ResetSoapCaller = resetSoapCaller;
        }

        string IHttpCaller.CallLicenseServer(string url, string action, string envelope, int timeout, ServerCallType callType)
        {
            return CallLicenseServer.Invoke(url, action, envelope, timeout, callType);
        }

        StreamReader IHttpCaller.CallSoapReader(string url, string action, string envelope, NTLMCredential credential, int timeout, string o365Token, ServerCallType callType)
        {
            // The returned StreamReader comes straight from the delegate; this class neither reads
            // nor disposes it.
            return CallSoapReader.Invoke(url, action, envelope, credential, timeout, o365Token, callType);
        }

        void IHttpCaller.ResetLicenseCaller()
        {
            // A missing reset action is skipped without an error.
            if (ResetLicenseCaller != null)
                ResetLicenseCaller();
        }

        void IHttpCaller.ResetSoapCaller()
        {
            if (ResetSoapCaller != null)
                ResetSoapCaller();
        }
    }
}
