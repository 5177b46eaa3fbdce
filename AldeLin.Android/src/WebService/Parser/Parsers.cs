/*
 * Reads two kinds of SOAP content. UserInfoParser maps each direct child element's local name to
 * its text, and GetVersionNavParser returns the text of the first grandchild of the parsed body.
 * Exceptions raised while reading the elements are wrapped in InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
	public static class UserInfoParser
    {
        public static Dictionary<string, string> Parse(XElement soap)
		{
		    var ret = new Dictionary<string, string>();

		    try
		    {
		        foreach (var el in soap.Elements())
		        {
		            string key = el.Name.LocalName;
		            string value = el.Value;
		            // Children with an empty name or empty text are skipped. A repeated name keeps
		            // the value of the last occurrence.
		            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
		            {
		                ret[key] = value;
		            }
		        }

		        return ret;
		    }
		    catch (Exception ex)
		    {
		        throw new InvalidSOAPException(ex);
		    }
		}
    }

	public class GetVersionNavParser
	{
		internal static string Parse(string soap)
		{
			// ParseBody runs outside the try, so its exceptions are not wrapped here.
			var el = ParserBase.ParseBody(soap);

			try
			{
				// For a body like <Resp><ver>X</ver></Resp>, this returns "X". A missing level
				// makes First throw, and that exception becomes InvalidSOAPException.
				return el.Elements().First().Elements().First().Value;
			}
			catch (Exception ex)
			{
				throw new InvalidSOAPException(ex);
			}
		}
	}
}
