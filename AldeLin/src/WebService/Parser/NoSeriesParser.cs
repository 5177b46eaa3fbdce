/*
 * Reads the NoSeries section of the init-config element into a dictionary keyed by page name, with
 * one NoSeries per child element; a missing section gives an empty dictionary.
 */
using AldeLin.Model.Configuration;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public class NoSeriesParser
    {
        private static string TAG_NO_SERIES = "NoSeries";
        private static string TAG_PAGE_NAME = "PageName";
        private static string TAG_FILE_NAME = "FieldName";
        private static string TAG_LAST_USED = "LastUsed";
        private static string TAG_INCREMENT = "Increment";

        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        public static IDictionary<string, NoSeries> Parse(XElement soap)
        {
            IDictionary<string, NoSeries> noSeriesDict = new Dictionary<string, NoSeries>();
            try
            {
                XElement noSeriesRoot = soap.Element(XName.Get(TAG_NO_SERIES, NAMESPACE));
                if (noSeriesRoot == null)
                    return noSeriesDict;
                // Every child counts as an entry whatever its name, and a repeated PageName
                // overwrites the earlier entry.
                foreach (XElement element in noSeriesRoot.Elements())
                {
                    String PageName = (string)element.Element(XName.Get(TAG_PAGE_NAME, NAMESPACE));
                    // TAG_FILE_NAME holds "FieldName", and its text becomes NoSeries.FieldName.
                    String FileName = (string)element.Element(XName.Get(TAG_FILE_NAME, NAMESPACE));
                    String LastUsed = (string)element.Element(XName.Get(TAG_LAST_USED, NAMESPACE));
                    // Increment is required: a missing element or non-integer text throws, as does
                    // a null PageName at the dictionary store, and the catch wraps either as
                    // InvalidSOAPException.
                    int Increment = (int)element.Element(XName.Get(TAG_INCREMENT, NAMESPACE));

                    NoSeries noSeries = new NoSeries()
                    {
                        PageName = PageName,
                        FieldName = FileName,
                        Last = LastUsed,
                        Increment = Increment
                    };
                    noSeriesDict[PageName] = noSeries;
                }
                return noSeriesDict;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

    }
}
