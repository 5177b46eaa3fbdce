/*
 * Reads the faultstring child of the first element in a SOAP body; if a WebException is thrown
 * while doing so, its message is returned instead.
 */
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public static class FaultParser
    {
        public static string Parse(string soap)
        {
            try
            {
                return (string)ParserBase.ParseBody(soap).Elements().First().Element("faultstring");
            }
            catch (WebException e)
            {
                return e.Message;
            }
        }
    }
}
