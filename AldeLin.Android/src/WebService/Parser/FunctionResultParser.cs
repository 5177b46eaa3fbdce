/*
 * Reads function results out of SOAP responses in two ways. Parse loads the whole envelope through
 * ParserBase.ParseBody and copies the return value element found under the first child of the
 * body, turning any failure into an InvalidSOAPException. ParseAndSaveBlob instead streams the
 * response with an XmlReader. It jumps to the element named after the function plus "_Result" and
 * decodes base64 content straight into the caller's stream through ReadBlob. It returns the file
 * name found beside that content.
 */
using System;
using System.Xml.Linq;
using AldeLin.Card;
using System.Linq;
using AldeLin.WebService.Exceptions;
using System.IO;
using System.Xml;
using AldeLin.Utils;


namespace AldeLin.WebService.Parser
{
  public static class FunctionResultParser
  {
    private const string TAG_DATA = "base64Result";
    private const string TAG_NAME = "fileName";
    private const string TAG_RETURN_VALUE = "return_value";

    static public FunctionResult Parse(string soap)
    {
      FunctionResult functionResult = new FunctionResult();
      XElement body = ParserBase.ParseBody(soap);
      try
      {
        // Only the first child of the body is searched; if it holds several return value elements
        // the last one wins. An empty body makes First throw, which the catch below wraps in
        // InvalidSOAPException.
        foreach (XElement elem in body.Elements().First().Elements())
        {
          if (elem.Name.LocalName == TAG_RETURN_VALUE)
          {
            functionResult.ReturnValue = elem.Value;
          }
        }
        return functionResult;
      }
      catch (Exception e)
      {
        throw new InvalidSOAPException(e);
      }
    }

    static public string ParseAndSaveBlob(StreamReader reader, Stream output, string functionName)
    {
      byte[] buffer = new byte[1024];
      string fileName = null;
      bool resultFound = false;
      using (XmlReader xmlReader = XmlReader.Create(reader))
      {
        if (xmlReader.ReadToFollowing(functionName + "_Result"))
        {
          // ReadElementContentAsString already leaves the reader on the next node, so this flag
          // skips one Read and keeps that node from being stepped over.
          bool advanced = false;
          while (advanced || xmlReader.Read())
          {
            advanced = false;
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
              if (xmlReader.Name == TAG_DATA)
              {
                try
                {
                  ReadBlob(output, buffer, xmlReader);
                }
                catch (XmlException ex)
                {
                  // An XmlException whose message contains "-1" is logged and reported as a
                  // missing function result; any other XmlException is rethrown unchanged.
                  if (ex.Message.Contains("-1"))
                  {
                    Trace.LogError(ex);
                    throw new Card.Exceptions.NoFunctionResultException();
                  }
                  throw;
                }
                resultFound = true;
                if (fileName != null)
                {
                  break;
                }
              }
              if (xmlReader.Name == TAG_NAME)
              {
                fileName = xmlReader.ReadElementContentAsString();
                advanced = true;
                if (resultFound)
                {
                  break;
                }
              }
            }
          }
        }
      }

      // A file name without blob data still counts as no result, while blob data without a file
      // name returns null.
      if (!resultFound)
      {
        throw new Card.Exceptions.NoFunctionResultException();
      }
      return fileName;
    }

    public static void ReadBlob(Stream output, byte[] buffer, XmlReader xmlReader)
    {
      int read = 0;
      // Each pass decodes at most one buffer, 1024 bytes when called from ParseAndSaveBlob, and
      // the loop ends when the read returns zero at the end of the element.
      while ((read = xmlReader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
      {
        output.Write(buffer, 0, read);
      }
    }


  }
}
