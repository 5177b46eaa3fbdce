/*
 * Reads the NoSeries section of a configuration response into a dictionary keyed by page name,
 * with one NoSeries object per child element. Any failure while reading is rethrown wrapped in
 * InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.Model.Configuration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public class NoSeriesParser
    {
        #region constants

        static string TAG_NO_SERIES = "NoSeries";
        static string TAG_PAGE_NAME = "PageName";
        static string TAG_FILE_NAME = "FieldName";        
        static string TAG_LAST_USED = "LastUsed";
        static string TAG_INCREMENT = "Increment";

        static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";  

        #endregion

        public static IDictionary<string, NoSeries> Parse(XElement soap)
        {
            Dictionary<string, NoSeries> res = new Dictionary<string, NoSeries>();
            try
            {
                XElement series = soap.Element(XName.Get(TAG_NO_SERIES, NAMESPACE));
                // A missing NoSeries section is not an error and yields an empty dictionary.
                if (series == null)
                {
                    return res;
                }
                foreach (XElement no in series.Elements())
                {
                    string PageName = (string)no.Element(XName.Get(TAG_PAGE_NAME, NAMESPACE));
                    string FileName = (string)no.Element(XName.Get(TAG_FILE_NAME, NAMESPACE));   
                    string lastUsed = (string)no.Element(XName.Get(TAG_LAST_USED, NAMESPACE));
                    // The int cast throws when Increment is absent or not an integer, which aborts
                    // the whole parse; the string casts above just give null for absent elements.
                    int increment = (int)no.Element(XName.Get(TAG_INCREMENT, NAMESPACE));

                    // Indexer assignment lets a later entry with the same page name replace an
                    // earlier one, while a null page name throws because dictionary keys cannot be
                    // null.
                    res[PageName] = new NoSeries
                        {
                            PageName = PageName,
                            FieldName = FileName,
                            Last = lastUsed,
                            Increment = increment
                        };
                }
                return res;
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }
    }
}
