/*
 * Collects flow filter entries from the FlowFilters child of a given XML element, one
 * FlowFilterItem per child, reading the page name, field name and filter text in one fixed
 * namespace.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;
using AldeLin.Model.Configuration;

namespace AldeLin.WebService.Parser
{
    public class FlowFilterParser
    {
        private static string TAG_FLOW_FILTERS = "FlowFilters";
        private static string TAG_PAGE_NAME = "PageName";
        private static string TAG_FIELD_NAME = "FieldName";
        private static string TAG_VALUE = "FilterText";

        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        public static IList<FlowFilterItem> Parse(XElement soap)
        {
            var result = new List<FlowFilterItem>();
            try
            {
                XElement notificationsElement = soap.Element(XName.Get(TAG_FLOW_FILTERS, NAMESPACE));
                // A missing FlowFilters element gives an empty list rather than an error.
                if (notificationsElement == null)
                {
                    return result;
                }

                foreach (XElement notificationElement in notificationsElement.Elements())
                {
                    // A missing child element casts to null, so that property is null; any
                    // exception in the loop is wrapped in InvalidSOAPException.
                    string pageName = (string)notificationElement.Element(XName.Get(TAG_PAGE_NAME, NAMESPACE));
                    string fieldName = (string)notificationElement.Element(XName.Get(TAG_FIELD_NAME, NAMESPACE));                    
                    string value = (string)notificationElement.Element(XName.Get(TAG_VALUE, NAMESPACE));


                    // The filter text is used as both the real and the visible value.
                    result.Add(new FlowFilterItem
                    {
                        PageName = pageName,
                        FieldName =  fieldName,
                        RealValue = value,
                        VisibleValue = value
                    });
                    
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }
    }
}
