/*
 * Adapts a set of delegates to the IHttpCaller interface, so code that holds the interface reaches
 * whatever functions were passed to the constructor. Each call method forwards its arguments
 * unchanged to the matching delegate property and returns that delegate's result. The two reset
 * methods run their actions only when one was supplied.
 */
using AldeLin.WebService.Caller;
using System;
using System.IO;

namespace AldeLin.WebService
{
    public class FunctionHttpCaller : IHttpCaller
    {
        public Func<HttpCallParams, ServerCallType, bool, string> CallLicenseServer { get; private set; }
        public Func<HttpCallParams, NTLMCredential, bool, string, ServerCallType, bool, StreamReader> CallSoapReader { get; private set; }
        public Func<HttpCallParams, StreamReader> CallParamsReaderSimple { get; private set; }
        public Action ResetLicenseCaller { get; private set; }
        public Action ResetSoapCaller { get; private set; }


        /// <summary>
        /// Builds a caller with no reset actions by passing null for both, so the reset interface
        /// methods then do nothing.
        /// </summary>
        public FunctionHttpCaller(
            Func<HttpCallParams, ServerCallType, bool, string> callLicenseServer,
            Func<HttpCallParams, NTLMCredential, bool, string, ServerCallType, bool, StreamReader> callSoapReader,
            Func<HttpCallParams, StreamReader> callParamsReaderSimple)
            : this(callLicenseServer, callSoapReader, callParamsReaderSimple, null, null) { }

        public FunctionHttpCaller(
            Func<HttpCallParams, ServerCallType, bool, string> callLicenseServer,
            Func<HttpCallParams, NTLMCredential, bool, string, ServerCallType, bool, StreamReader> callSoapReader,
            Func<HttpCallParams, StreamReader> callParamsReaderSimple,
            Action resetLicenseCaller,
            Action resetSoapCaller)
        {
            CallLicenseServer = callLicenseServer;
            CallSoapReader = callSoapReader;
            CallParamsReaderSimple = callParamsReaderSimple;
            ResetLicenseCaller = resetLicenseCaller;
            ResetSoapCaller = resetSoapCaller;
        }

        /// <summary>
        /// The interface members are implemented explicitly because the public delegate properties
        /// share their names; inside this body the name refers to the property, whose delegate is
        /// then invoked.
        /// </summary>
        string IHttpCaller.CallLicenseServer(HttpCallParams httpCallParams, ServerCallType callType, bool isConnectionReuseDisabled) =>
            CallLicenseServer(httpCallParams, callType, isConnectionReuseDisabled);

        StreamReader IHttpCaller.CallSoapReader(HttpCallParams httpCallParams, NTLMCredential credential, bool isO365Auth, string o365Token, ServerCallType callType, bool isConnectionReuseDisabled) =>
            CallSoapReader(httpCallParams, credential, isO365Auth, o365Token, callType, isConnectionReuseDisabled);

        void IHttpCaller.ResetLicenseCaller()
        {
            // The null check makes the reset actions optional, as the shorter constructor leaves
            // them unset.
            if (ResetLicenseCaller != null)
                ResetLicenseCaller();
        }

        void IHttpCaller.ResetSoapCaller()
        {
            if (ResetSoapCaller != null)
                ResetSoapCaller();
        }

        /// <summary>
        /// Only the call parameters are forwarded; this path takes no credential, token or call
        /// type.
        /// </summary>
        StreamReader IHttpCaller.CallParamsReaderSimple(HttpCallParams httpCallParams) =>
            CallParamsReaderSimple(httpCallParams);

    }
}
