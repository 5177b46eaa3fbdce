/*
 * Returns the text of the first child of the first child of the element ParserBase.ParseBody
 * yields; a missing element makes First throw, which becomes InvalidSOAPException.
 */
using AldeLin.WebService.Exceptions;
using System;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using AldeLin.Utils;

namespace AldeLin.WebService.Parser
{
    public class GetVersionNavParser
    {
        internal static string Parse(string soap)
        {
            XElement rootElement = ParserBase.ParseBody(soap);
            try
            {
                return rootElement.Elements().First().Elements().First().Value;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
    }
}
