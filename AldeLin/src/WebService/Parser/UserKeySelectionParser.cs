/*
 * Builds a UserKeySelection for each child element, reading a page number, key number and
 * ascending flag. Every entry starts with status NotModified. Any failure is rethrown as
 * InvalidSOAPException, so the list is either complete or not returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.Model.Configuration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class UserKeySelectionParser
    {
        private static string USERKEYSELECTIONS_RATE_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        private const string TAG_PAGE_NO = "PageNo";
        private const string TAG_KEY_NO = "KeyNo";
        private const string TAG_ASCENDING = "Ascending";

        public static List<UserKeySelection> Parse(XElement soap)
        {
            var userKeySelections = new List<UserKeySelection>();

            try
            {
                foreach (var item in soap.Elements())
                {
                    var userKeySelection = ParseUserKeySelection(item);
                    if (userKeySelection != null)
                    {
                        userKeySelections.Add(userKeySelection);
                    }
                }

                return userKeySelections;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        private static UserKeySelection ParseUserKeySelection(XElement item)
        {
            string ns = USERKEYSELECTIONS_RATE_NAMESPACE;

            // All three values are required, because the explicit int and bool casts throw when an
            // element is missing. Ascending accepts the XML boolean forms, such as "true",
            // "false", "1" and "0".
            return new UserKeySelection
            {
                PageNo = (int)item.Element(XName.Get(TAG_PAGE_NO, ns)),
                KeyNo = (int)item.Element(XName.Get(TAG_KEY_NO, ns)),
                Ascending = (bool)item.Element(XName.Get(TAG_ASCENDING, ns)),
                Status = UserKeySelection.State.NotModified
            };
        }
    }
}
