/*
 * Pulls a base64 payload and its compression method out of a SOAP reply or a JSON-wrapped XML
 * reply, then writes the decompressed bytes to a file. ParseAndSave looks for the
 * "<function>_Result" element, and ParseAndSaveJsonXml first unwraps the XML text from the JSON
 * value and then looks for "return_value"; both go through ParseAndSaveXml. For application data,
 * the settings and compression values go to DeviceSettingsFromServer. Otherwise SaveData decodes
 * the base64 text and decompresses it through the platform compression helper.
 */
using AldeLin.Card.Exceptions;
using AldeLin.Utils;
using System;
using System.IO;
using System.Xml;

namespace AldeLin.WebService.Parser
{
    public class CompressDataParser
    {
        public static string ParseAndSave(StreamReader reader, string filePath, string functionName, bool isAppData)
        {
            return ParseAndSaveXml(reader, filePath, functionName + "_Result", isAppData);
        }

        private const string TAG_DATA = "_settings";
        private const string TAG_COMPRESSION = "_compressionMethod";
        private const string TAG_RETURN_VALUE = "return_value";

        private static string ParseAndSaveXml(StreamReader reader,string filePath, string rooTagName, bool isAppData)
        {
            // This method is internally used for parsing SOAP responses, as well as the translate "XML" response from the web service.
            // the variable "rooTagName" contains the name (and thereby also implicit the wanted content) of the XML to extract from the web service response.
            string compressionValue = null;
	        string returnValueXml = null;
            string value = null;
	        bool hasValue = false;

            using (XmlReader xmlReader = XmlReader.Create(reader))
	        {
	            // If the root tag is absent the loop never runs, hasValue stays false, and
	            // NoFunctionResultException is thrown below.
	            if (xmlReader.ReadToFollowing(rooTagName))
	            {
	                // ReadElementContentAsString leaves the reader on the node after the element,
	                // which may already be the next element; reread lets that node be examined
	                // without a further Read skipping past it.
	                bool reread = false;
	                while (reread || xmlReader.Read())
	                {
	                    reread = false;
	                    if (xmlReader.NodeType == XmlNodeType.Element)
	                    {
		                    // These checks are separate ifs, not else-ifs: after one element is
		                    // consumed, the reader sits on the following node, so the later checks
		                    // inspect that node as well.
		                    if (xmlReader.Name == TAG_RETURN_VALUE) 
		                    {
			                    returnValueXml = xmlReader.ReadElementContentAsString();
		                    }
		
		                    if (xmlReader.Name == TAG_DATA)
		                    {
                                try
                                {
                                    value = xmlReader.ReadElementContentAsString();
                                }
                                catch (XmlException ex)
                                {
                                    // An XmlException whose message contains "-1" is logged and
                                    // reported as NoFunctionResultException; any other XML error
                                    // is rethrown unchanged.
                                    if (ex.Message.Contains("-1"))
                                    {
                                        Trace.LogError(ex);
                                        throw new NoFunctionResultException();
                                    }
                                    throw;
                                }
			                    hasValue = true;
			                    // The scan stops once both payload and compression are known; if
			                    // compression comes after the payload, the loop runs on until it
			                    // is read.
			                    if (compressionValue != null) break;
		                    }
		
		                    if (xmlReader.Name == TAG_COMPRESSION)
		                    {
			                    compressionValue = xmlReader.ReadElementContentAsString();
			                    reread = xmlReader.NodeType == XmlNodeType.Element;
		                    }
	                    }
	                }
	            }
	        }

	        if (!hasValue)
	            throw new NoFunctionResultException();

	        // For application data the return_value XML is handed back to the caller; for other
	        // data the payload is only written and null is returned.
	        if (isAppData)
	        {
                var deviceSettingsFromServer = new DeviceSettingsFromServer(value, compressionValue);
                deviceSettingsFromServer.SaveDeviceSettings(filePath);
		        return returnValueXml;
	        }

	        SaveData(filePath, value, compressionValue);

	        return null;
        }

        private static void SaveData(string filePath, string data, string compression)
        {
            SaveData(filePath, data, MultipleFileDataParser.ParseCompressionMethod(compression));
        }

        public static void SaveData(string filePath, string base64string, CompressionMethod compressionMethod)
        {
            // A null or empty payload writes nothing, not even an empty file.
            if (string.IsNullOrEmpty(base64string))
                return;

            using (var outputStream = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath, MNFileAccess.WriteNew))
            {
                using (var memStream = new MemoryStream(Convert.FromBase64String(base64string)))
                {
                    memStream.Seek(0, SeekOrigin.Begin);
                    MNPlatform.Inst.CompressionHelper.Decompress(memStream, outputStream, compressionMethod);
                }
            }
        }

        public static string ParseAndSaveJsonXml(StreamReader reader, string filePath, bool isAppData)
        {
            // parse json, extract value, paste it into a StreamReader, call ParseAndSaveXml
            var xmlStr = FunctionResultParser.ParseJsonValue(reader);
            // The unwrapped JSON value has its content under "return_value", so that tag takes the
            // place of the SOAP "<function>_Result" tag.
            const string NO_KEY_IN_JSON__NODE_CALLED__RETURN_VALUE = "return_value";
            using (var xmlReader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlStr))))
            {
                return ParseAndSaveXml(xmlReader, filePath, NO_KEY_IN_JSON__NODE_CALLED__RETURN_VALUE, isAppData);
            }
        }
    }
}
