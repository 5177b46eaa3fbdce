using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Login
{
    /// <summary>
    /// Thrown when the server speaks a different web service protocol than the one configured.
    /// </summary>
    public class NAVProtocolMismatchException : Exception
    {
        private const String ODATA = "OData";
        private const String SOAP = "SOAP";

        public bool IsODataExpected { get; private set; }

        public NAVProtocolMismatchException(bool isODataExpected, Exception ex)
            : base(CreateMessage(isODataExpected), ex)
        {
            IsODataExpected = isODataExpected;
        }

        private static String CreateMessage(bool isODataExpected)
        {
            // The expected protocol goes first and the other one second, e.g. expecting OData
            // gives ("OData", "SOAP").
            return String.Format(Strings.ERROR_NAV_PROTOCOL,
                (isODataExpected ? ODATA : SOAP), (isODataExpected ? SOAP : ODATA));
        }
    }
}
