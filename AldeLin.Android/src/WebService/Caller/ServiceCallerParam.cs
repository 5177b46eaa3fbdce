/*
 * Carries one web service request: SOAP envelope, page or codeunit name, optional function name,
 * timeout and call type. An empty FunctionName selects a page ReadMultiple call.
 */
using AldeLin.Utils;

namespace AldeLin.WebService.Caller
{
    public class ServiceCallerParam
    {
        public string Envelope { get; set; }
        public string PageName { get; set; }
        public string FunctionName { get; set; }
        public int Timeout { get; set; }
        public ServerCallType ServerCallType { get; private set; }

        public ServiceCallerParam(ServerCallType serverCallType)
        {
            // Defaults to the same 120 seconds as AldeLinServiceCaller.TIME_OUT_SEC.
            Timeout = 120 /* seconds */;
            ServerCallType = serverCallType;
        }
    }
}
