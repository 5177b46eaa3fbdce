/*
 * Turns function-call replies into FunctionResult values or saved blobs. The SOAP path reads the
 * return_value child, and the JSON path takes the "value" property, parses its text as XML and
 * reads the first fieldControl element. Blob replies go through a forward-only XmlReader that
 * decodes base64result straight into the caller's stream and returns the fileName text. ReadBlob
 * is also used by MultipleFileDataParser.
 */
using AldeLin.WebService.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AldeLin.Utils;
using AldeLin.Card;
using AldeLin.Card.Exceptions;
using AldeLin.Model.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace AldeLin.WebService.Parser
{
    public static class FunctionResultParser
    {
        private const string TAG_DATA = "base64result";
        private const string TAG_NAME = "fileName";
        private const string TAG_RETURN_VALUE = "return_value";
        private const string TAG_FIELD_CONTROL = "fieldControl";

        public static Card.FunctionResult Parse(string soap)
        {
            Card.FunctionResult result = new Card.FunctionResult();
            // ParseBody runs outside the try, so its exceptions are not wrapped as
            // InvalidSOAPException.
            XElement rootElement = ParserBase.ParseBody(soap);
            try
            {
                // An empty body makes First throw, which is wrapped below. With several
                // return_value children the last one wins, and with none ReturnValue keeps its
                // default.
                var nodes = rootElement.Elements().First()
                .Elements();
                foreach (var node in nodes)
                {
                    if (node.Name.LocalName == TAG_RETURN_VALUE)
                    {
                        result.ReturnValue = node.Value;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        public static string ParseAndSaveBlob(StreamReader reader, Stream output, string functionName)
        {
            // The scan starts at an element named after the function, e.g. "GetFile" gives
            // "GetFile_Result".
            return ParseAndSaveBlobXml(reader, output, functionName + "_Result");
        }

        private static string ParseAndSaveBlobXml(StreamReader reader, Stream output, string rooTagName)
        {
            byte[] buffer = new byte[1024];
            string fileName = null;
            bool foundData = false;
            // ReadElementContentAsString leaves the reader on the node after fileName, so skipRead
            // makes the next pass test that node instead of reading past it.
            bool skipRead = false;
            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                // Without the root tag the loop never runs and NoFunctionResultException is thrown
                // below.
                if(xmlReader.ReadToFollowing(rooTagName))
                while (skipRead || xmlReader.Read())
                {
                    skipRead = false;
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // The data tag matches in any letter case, but fileName must match
                        // exactly.
                        if (xmlReader.Name.ToLower() == TAG_DATA)
                        {
                            try
                            {
                                ReadBlob(output, buffer, xmlReader);
                            }
                            catch (XmlException e)
                            {
                                // Only an XmlException whose message contains "-1" becomes
                                // NoFunctionResultException; any other XmlException propagates.
                                if (e.Message.Contains("-1"))
                                {
                                    Trace.LogError(e);
                                    throw new NoFunctionResultException();
                                }
                                else
                                    throw;
                            }
                            foundData = true;
                            // Scanning stops once both are found and otherwise runs to the end of
                            // the document, so fileName may be returned as null.
                            if (fileName != null)
                                break;
                        }
                        if (xmlReader.Name == TAG_NAME)
                        {
                            fileName = xmlReader.ReadElementContentAsString();
                            if (foundData)
                                break;
                            skipRead = true;
                        }
                    }
                }
            }
            if (!foundData)
                throw new NoFunctionResultException();
            return fileName;
        }        

        /// <summary>
        /// ReadElementContentAsBase64 returns the decoded byte count and 0 at the end, so a
        /// 3000-byte blob is written as 1024, 1024 and 952 bytes.
        /// </summary>
        public static void ReadBlob(Stream output, byte[] buffer, XmlReader xmlReader)
        {
            int read = 0;
            while ((read = xmlReader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, (int)read);
            }
        }

        public static Card.FunctionResult ParseJson(string json)
        {
            if (json.Length == 0) return new Card.FunctionResult();
            string xml = ParseJsonValue(ParserBase.ParseJson(json));
            return ParseJsonXml(xml);
        }

        public static string ParseJsonValue(string json)
        {
            if (json.Length == 0) return "";
            return ParseJsonValue(ParserBase.ParseJson(json));
        }

        public static string ParseJsonValue(StreamReader reader)
        {
            return ParseJsonValue(ParserBase.ParseJson(reader));
        }

        public static string ParseJsonValue(JToken jToken)
        {
            try
            {
                // Only direct children are checked, with a case-sensitive name, and the first
                // "value" wins.
                foreach (var child in jToken.Children())
                {
                    var property = child as JProperty;
                    if (property != null && property.Name == "value")
                    {
                        // A string comes back as its unescaped text, and any other token as its
                        // JSON text, e.g. the number 5 as "5".
                        return property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
            throw new InvalidSOAPException("value not found in json");
        }

        public static string ParseAndSaveBlobJson(StreamReader reader, Stream output)
        {
            string xml = ParseJsonValue(reader);
            // The XML is re-encoded as UTF-8 in memory so the same streaming scan applies,
            // starting at return_value.
            using (StreamReader xmlReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                return ParseAndSaveBlobXml(xmlReader, output, TAG_RETURN_VALUE);
            }
        }

        private static Card.FunctionResult ParseJsonXml(string xmlString)
        {
            using (StreamReader input = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xmlString))))
            {
                return ParseJsonXml(input);
            }
        }

        private static Card.FunctionResult ParseJsonXml(StreamReader reader)
        {
            Card.FunctionResult result = new Card.FunctionResult();

            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                // Takes the first fieldControl anywhere in document order; without one ReturnValue
                // keeps its default.
                if (xmlReader.ReadToFollowing(TAG_FIELD_CONTROL))
                {
                    result.ReturnValue = xmlReader.ReadElementContentAsString();
                    return result;
                }
            }
            return result;
        }
    }
   
}
