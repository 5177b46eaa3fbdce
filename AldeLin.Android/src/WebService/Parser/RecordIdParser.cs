/*
 * Reads a record id as the text of the first child of the SOAP body's first element. ParseBody
 * exceptions pass through; a missing element becomes InvalidSOAPException.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public class RecordIdParser
    {
        public string Parse(string soap)
        {
            XElement xSoapBody = ParserBase.ParseBody(soap);

            try
            {
                return xSoapBody.Elements().First().Elements().First().Value;
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }
    }
}
