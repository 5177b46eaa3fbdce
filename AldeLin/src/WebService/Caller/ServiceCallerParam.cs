/*
 * Groups the inputs of one server call. ServiceCallerParam pairs an HttpCallParams with a
 * ServerCallType and a card-action flag, both fixed at construction. HttpParams can still be
 * assigned later, and AldeLinServiceCaller writes Url on it before each call.
 */
using System.Collections.Generic;

namespace AldeLin.WebService.Caller
{
    public class ServiceCallerParam
    {
        public HttpCallParams HttpParams { get; set; }
        public ServerCallType ServerCallType { get; private set; }
        public bool IsCardAction { get; private set; }

        /// <summary>
        /// Here HttpParams stays null and must be assigned before AldeLinServiceCaller uses it.
        /// </summary>
        public ServiceCallerParam(ServerCallType serverCallType) : this(serverCallType, false)
        { }

        public ServiceCallerParam(ServerCallType serverCallType, bool isCardAction)
        {
            ServerCallType = serverCallType;
            IsCardAction = isCardAction;
        }

        public ServiceCallerParam(ServerCallType serverCallType, HttpCallParams httpParams)
            : this(serverCallType, httpParams, false)
        { }

        public ServiceCallerParam(ServerCallType serverCallType, HttpCallParams httpParams, bool isCardAction)
            : this(serverCallType, isCardAction)
        {
            HttpParams = httpParams;
        }
    }

    public class HttpCallParams
    {
        /// <summary>
        /// The address actually requested; AldeLinServiceCaller overwrites it with UrlOri plus any
        /// retry suffix.
        /// </summary>
        public string Url { get; set; }
        public string UrlOri { get; set; } //original url, url from which the real url was built
        public string UrlOriWithoutTenant { get; set; } //original url without tenant, url from which the real url was built
        public Dictionary<string, string> HeaderParams { get; set; }

        public HttpMethodType MethodType{ get; set; }
        /// <summary>
        /// Enum name as text, so POST gives "POST".
        /// </summary>
        public string MethodThext{ get { return MethodType.ToString(); } }

        public string ContentText { get; set; }
        public Dictionary<string, string> ContentParams { get; set; }
        public int Timeout { get; set; }

        public bool IsResponseCanBeEmpty { get; set; }


        public HttpCallParams()
        {
			// Default is 120 seconds, matching AldeLinServiceCaller.TIME_OUT_SEC.
			Timeout = 120;
		}
    }
}
