/*
 * Turns web service replies into parsed trees and raises server-reported errors as exceptions.
 * ParseBody loads a SOAP envelope and returns its Body element. A faultstring in the body's first
 * child becomes a WebException. Unparseable text becomes HtmlException when it contains an html
 * tag, and InvalidSOAPException otherwise. GetResultElements and GetMultipleCreateResultElements
 * then pick the record elements out of a body, using the per-page namespace from
 * GetPageXMLNamespace. The JSON section does the same for OData replies: a top-level "error"
 * object or a failed $batch response becomes WebException, while ParseJsonError only reports an
 * error without throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AldeLin.WebService.Parser
{
    public static class ParserBase
    {
        private const string ENVELOPE_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";

        public const string TAG_ALDELIN_FILTER = "AldeLinFilter";
        
        public static XElement ParseBody(string soap)
        {
            XName xSoapEnvelope = XName.Get("Envelope", ENVELOPE_NAMESPACE);
            XName xSoapBody = XName.Get("Body", ENVELOPE_NAMESPACE);

            try
            {
                // With CheckCharacters off, the reader does not reject characters that are invalid
                // in XML.
                using (XmlReader rdr = XmlReader.Create(new StringReader(soap), new XmlReaderSettings() { CheckCharacters = false }))
                {
                    // A missing Envelope or Body yields null, and the Elements call in
                    // HandleFaultString then throws NullReferenceException, which the general
                    // catch turns into InvalidSOAPException or HtmlException.
                    return HandleFaultString(XDocument.Load(rdr).Element(xSoapEnvelope).Element(xSoapBody));
                }
            }
            catch (System.Net.WebException)
            {
                // Rethrown as is, so the WebException built from a SOAP fault is not wrapped by
                // the general catch below.
                throw;
            }
            catch (Exception ex)
            {
                // The check ignores case: a reply starting with "<!DOCTYPE html><HTML>" contains
                // "<html" after ToLower and becomes HtmlException with the whole text.
                if (soap.ToLower().IndexOf("<html") >= 0)
                {
                    throw new HtmlException(soap);
                }

                throw new InvalidSOAPException(ex);
            }
        }

        public static XElement ParseBody(StreamReader streamReader)
        {
            XDocument xDoc;
            return ParseBody(streamReader, out xDoc);
        }

        /// <summary>
        /// Also hands out the loaded document so callers can read beyond the body.
        /// </summary>
        public static XElement ParseBody(StreamReader streamReader, out XDocument xDoc)
        {
            XName xSoapEnvelope = XName.Get("Envelope", ENVELOPE_NAMESPACE);
            XName xSoapBody = XName.Get("Body", ENVELOPE_NAMESPACE);

            try
            {
                using (XmlReader rdr = XmlReader.Create(streamReader, new XmlReaderSettings() { CheckCharacters = false }))
                {
                    xDoc = XDocument.Load(rdr);
                    return HandleFaultString(xDoc.Element(xSoapEnvelope).Element(xSoapBody));
                }
            }
            catch (System.Net.WebException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string str;
                try
                {
                    // Only text the XML reader left unread is available here; if even that read
                    // fails, the original parse error is wrapped.
                    str = streamReader.ReadToEnd();
                }
                catch(Exception)
                {
                    throw new InvalidSOAPException(ex);
                }

                if (str.ToLower().IndexOf("<html") >= 0)
                {
                    throw new HtmlException(str);
                }

                throw new InvalidSOAPException(ex);
            }
        }

        private static XElement HandleFaultString(XElement body)
        {
            // An empty body is returned as is. Otherwise the first child is checked for an
            // unqualified faultstring element, as in a SOAP 1.1 Fault: <Fault><faultstring>Not
            // found</faultstring></Fault> raises WebException("Not found").
            if (body.Elements().Count() == 0)
            {
                return body;
            }
            var faultString = (string)body.Elements().First().Element("faultstring");

            if (!string.IsNullOrEmpty(faultString))
            {
                throw new System.Net.WebException(faultString);
            }

            return body;
        }
        
        public static IEnumerable<XElement> GetResultElements(string pageName, XElement body)
        {
            // Three cases: with a ReadMultiple_Result in the page namespace, the records are the
            // children of the first child of the body's first element; an empty body gives an
            // empty sequence; otherwise the records are the children of the body's first element.
            IEnumerable<XElement> xResultElements = body.Element(XName.Get("ReadMultiple_Result", GetPageXMLNamespace(pageName))) != null
                                                       ? body.Elements().First().Elements().Take(1).Elements()
                                                       : body.Elements().FirstOrDefault() == null
                                                             ? body.Elements()
                                                             : body.Elements().First().Elements();
            return xResultElements;
        }

        public static string GetPageXMLNamespace(string pageName)
        {
            string pageNameToLower = pageName.ToLower(CultureInfo.InvariantCulture);
            // Lowering with the invariant culture keeps the result independent of the device
            // culture: "Customer" gives "urn:microsoft-dynamics-schemas/page/customer".
            return "urn:microsoft-dynamics-schemas/page/" + pageNameToLower;
        }

        /// <summary>
        /// The records of a CreateMultiple or UpdateMultiple reply are the grandchildren of its
        /// result element, as for ReadMultiple.
        /// </summary>
        public static IEnumerable<XElement> GetMultipleCreateResultElements(string pageName, XElement body)
        {
            XElement result = body.Element(XName.Get("CreateMultiple_Result", GetPageXMLNamespace(pageName)))
                              ?? body.Element(XName.Get("UpdateMultiple_Result", GetPageXMLNamespace(pageName)));
            // CreateMultiple is looked up first. Without either result element the sequence is
            // empty; a result element with no children makes First throw.
            return result == null ? Enumerable.Empty<XElement>() : result.Elements().First().Elements();
        }

        #region OData (JSON)

        /// <summary>
        /// The JSON counterpart of ParseBody: an "error" object in the reply is raised as
        /// WebException with its message. Dates stay text, as the server sent them.
        /// </summary>
        public static JToken ParseJson(string json)
        {
            return ParseJson(new StringReader(json));
        }

        public static JToken ParseJson(TextReader reader)
        {
            // DateParseHandling.None keeps ISO date strings as JSON strings instead of converting
            // them to DateTime values.
            using (var jsonReader = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None })
            {
                return HandleJsonError(JToken.ReadFrom(jsonReader));
            }
        }

        private static JToken HandleJsonError(JToken root)
        {
            // Only an object root is checked, because the string indexer of a JArray root would
            // throw; an array root is returned unchanged.
            var error = root.Type == JTokenType.Object ? root["error"] : null;
            if (error != null)
            {
                throw new System.Net.WebException((string)error["message"]);
            }
            return root;
        }

        /// <summary>
        /// Reads a $batch reply. The first failed response is raised as WebException with its
        /// error message.
        /// </summary>
        public static void ParseBatchResultJson(TextReader reader)
        {
            // With no parseBody only the status checks run, and the empty list is discarded.
            ParseBatchResultJson<object>(reader, null).ToList();
        }

        /// <summary>
        /// Returns one item per successful response, made by parseBody from the response's "body"
        /// property.
        /// </summary>
        public static IEnumerable<T> ParseBatchResultJson<T>(TextReader reader, Func<JProperty, T> parseBody)
        {
            var results = new List<T>();
            // A reply without a "responses" property gives an empty list.
            var responses = ParseJson(reader)["responses"];
            if (responses == null)
            {
                return results;
            }

            foreach (JToken response in responses.Children())
            {
                var body = response.Children<JProperty>().FirstOrDefault(p => p.Name == "body");
                // A missing status gives null, and null >= 400 is false, so such a response counts
                // as successful.
                var status = (int?)response["status"];
                // Example: status 404 with body {"error":{"message":"Not found"}} raises
                // WebException("Not found"); status 500 without a body raises "HTTP 500". Items
                // from earlier responses are lost.
                if (status >= 400)
                {
                    var error = body == null ? null : body.Value["error"];
                    throw new System.Net.WebException(error == null ? "HTTP " + status : (string)error["message"]);
                }
                // Successful responses without a body add nothing, so the result can have fewer
                // items than there were responses.
                if (parseBody != null && body != null)
                {
                    results.Add(parseBody(body));
                }
            }
            return results;
        }

        /// <summary>
        /// The message of an OData error reply, or null when the text is no such reply.
        /// </summary>
        public static string ParseJsonError(string responseText)
        {
            string code;
            var exception = ParseJsonError(responseText, out code);
            return exception == null ? null : exception.Message;
        }

        /// <summary>
        /// The error of an OData error reply as an AldeLinException, with its code; null when the
        /// text is no such reply.
        /// </summary>
        public static Exception ParseJsonError(string responseText, out string errorCode)
        {
            // errorCode stays null unless an error object is found.
            errorCode = null;
            try
            {
                // Text that is not JSON, such as an HTML page, makes JToken.Parse throw a
                // JsonException, which is answered with null.
                var root = JToken.Parse(responseText);
                var error = root.Type == JTokenType.Object ? root["error"] : null;
                if (error == null)
                {
                    return null;
                }
                errorCode = (string)error["code"];
                return new AldeLinException((string)error["message"]);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        #endregion
    }
}
