/*
 * Turns the child elements of a SOAP element into a dictionary of OfflinePageInfo keyed by page
 * name. It reads each child's PageName, LastModDateTime, RecordCount and PageLevelSync elements in
 * one fixed namespace. Children without a page name are skipped, and any failure is rethrown as
 * InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    ///  offlinepage parser
    /// </summary>
    public static class OfflinePageParser
    {
        private static String TAG_PAGE_NAME = "PageName";
        private static String TAG_LASTMOD_DATE_TIME = "LastModDateTime";
        private static String TAG_RECORD_COUNT = "RecordCount";
        private static String TAG_PAGE_LEVEL_SYNC = "PageLevelSync";
        private static String NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        /// <summary>
        /// Parse
        /// </summary>
        public static Dictionary<string, OfflinePageInfo> Parse(XElement soap)
        {
            Dictionary<string, OfflinePageInfo> hashtable = new Dictionary<string, OfflinePageInfo>();
            try
            {
                foreach (XElement item in soap.Elements())
                {
                    // The string conversion yields null for a missing element, so such children
                    // fail the check below and are dropped.
                    String key = (String)item.Element(XName.Get(TAG_PAGE_NAME, NAMESPACE));
                    if (!String.IsNullOrEmpty(key))
                    {
                        OfflinePageInfo page = new OfflinePageInfo();
                        page.PageName = key;
                        if (String.IsNullOrEmpty((String)item.Element(XName.Get(TAG_LASTMOD_DATE_TIME, NAMESPACE))))
                        {
                            // A missing or empty timestamp becomes DateTime.MinValue instead of
                            // failing.
                            page.LastModified = DateTime.MinValue;
                        }
                        else
                        {
                            // The XElement conversion to DateTime expects XML date-time text;
                            // anything else throws and ends as InvalidSOAPException.
                            page.LastModified = (DateTime)item.Element(XName.Get(TAG_LASTMOD_DATE_TIME, NAMESPACE));
                        }
                        String recordCount = (String)item.Element(XName.Get(TAG_RECORD_COUNT, NAMESPACE));
                        if (!String.IsNullOrEmpty(recordCount))
                        {
                            // Without this element RecordCount keeps its default, while
                            // non-numeric or overflowing text makes Int32.Parse throw.
                            page.RecordCount = Int32.Parse(recordCount);
                        }                        
                        String pageLevelSync = (String)item.Element(XName.Get(TAG_PAGE_LEVEL_SYNC, NAMESPACE));
                        if (!String.IsNullOrEmpty(pageLevelSync))
                        {
                            page.IsPageLevelSync = AldeLin.Card.FieldValues.BooleanFieldValue.RealValueToBoolean(pageLevelSync).Value;
                        }
                        // The indexer makes a repeated page name replace the earlier entry instead
                        // of throwing.
                        hashtable[key] = page;
                    }
                }
                return hashtable;
            }
            catch (Exception ex)
            {
                // This also covers a null soap argument, because Elements is called inside the
                // try.
                throw new InvalidSOAPException(ex);
            }
        }
    }
}
