using System.Linq;
using System.Net;
using System.Xml.Linq;


namespace AldeLin.WebService.Parser
{
    public static class FaultParser
    {
        /// <summary>
        /// Returns the faultstring of the first body element, or null when that element has none.
        /// </summary>
        public static string Parse(string soap)
        {
            try
            {
                var bodyElement = ParserBase.ParseBody(soap);
                var faultElement = bodyElement.Elements().First();

                // Returns the fault string
                return (string) faultElement.Element("faultstring");
            }
            catch (WebException webException)
            {
                // Probably a HTML page returned as error message. Return the exception message
                return webException.Message;
            }
        }
    }
}
