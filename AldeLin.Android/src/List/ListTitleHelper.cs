using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.Model;
using AldeLin.Card;
using AldeLin.Model.Configuration;

namespace AldeLin.List
{
    public static class ListTitleHelper
    {
        /// <summary>
        /// A drilldown title is "prefix: first line of the parent card", where the prefix is
        /// parentName if it is given and the page name otherwise. When the prefix is hidden, only
        /// the first line of the parent card is returned.
        /// </summary>
        public static string GetTitle(AldeLin.Model.Configuration.Page page, AldeLin.Card.Card parentCard, string parentName)
        {
            if (page.HideDrilldownTitlePrefix)
            {
                return parentCard.FirstLine;
            }

            string prefix = page.LocalizedName;
            if (!string.IsNullOrEmpty(parentName))
            {
                prefix = parentName;
            }

            return string.Format("{0}: {1}", prefix, parentCard.FirstLine);
        }

        public static string GetTitle(AldeLin.Model.Configuration.Page page, string parentName)
        {
            if (string.IsNullOrEmpty(parentName))
            {
                return page.LocalizedName;
            }
            else
            {
                return parentName;
            }
        }
    }
}
