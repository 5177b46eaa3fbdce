/*
 * Carries as its message the raw HTML text ParserBase received instead of SOAP.
 */
using System;

namespace AldeLin.WebService.Exceptions
{    
    public class HtmlException : Exception 
    {
        public HtmlException(string html) : base(html)
        {
        }
    }
}
