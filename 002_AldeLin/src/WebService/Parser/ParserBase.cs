using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Shared SOAP reply handling. Returns the envelope Body, raises server faults as WebException
    /// and HTML pages as HtmlException.
    /// </summary>
    public static class ParserBase
    {
        private const string ENVELOPE_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
        
        public static XElement ParseBody(string soap)
        {
            XName xSoapEnvelope = XName.Get("Envelope", ENVELOPE_NAMESPACE);
            XName xSoapBody = XName.Get("Body", ENVELOPE_NAMESPACE);

            try
            {
                // With CheckCharacters off, replies holding characters not allowed in XML still
                // load.
                using (XmlReader rdr = XmlReader.Create(new StringReader(soap), new XmlReaderSettings() { CheckCharacters = false }))
                {
                    return HandleFaultString(XDocument.Load(rdr).Element(xSoapEnvelope).Element(xSoapBody));
                }
            }
            catch (System.Net.WebException)
            {
                // Rethrown unchanged so a server fault from HandleFaultString is not wrapped as
                // InvalidSOAPException.
                throw;
            }
            catch (Exception ex)
            {
                // A missing Envelope or Body also lands here. Text containing "<html" in any case
                // becomes HtmlException with the whole reply.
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
                    // Only text left unread after the failed load is checked for HTML. If this
                    // read fails, the original parse error is reported.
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
            // An empty Body is a valid reply and is returned as is.
            if (body.Elements().Count() == 0)
            {
                return body;
            }
            // Only the first child is searched, with an unqualified faultstring name.
            var faultString = (string)body.Elements().First().Element("faultstring");

            if (!string.IsNullOrEmpty(faultString))
            {
                throw new System.Net.WebException(faultString);
            }

            return body;
        }
        
        public static IEnumerable<XElement> GetResultElements(string pageName, XElement body)
        {
            // For ReadMultiple_Result the records are grandchildren of the first element,
            // otherwise children. An empty Body yields an empty sequence.
            IEnumerable<XElement> xResultElements = body.Element(XName.Get("ReadMultiple_Result", GetPageXMLNamespace(pageName))) != null
                                                       ? body.Elements().First().Elements().First().Elements()
                                                       : body.Elements().FirstOrDefault() == null
                                                             ? body.Elements()
                                                             : body.Elements().First().Elements();
            return xResultElements;
        }

        public static string GetPageXMLNamespace(string pageName)
        {
            // The invariant culture keeps the namespace independent of device culture: "Customer"
            // gives "urn:microsoft-dynamics-schemas/page/customer".
            string pageNameToLower = pageName.ToLower(CultureInfo.InvariantCulture);
            return "urn:microsoft-dynamics-schemas/page/" + pageNameToLower;
        }
    }
}
