/*
 * Builds the header lines for a list opened from a parent card: a title of the form "name: parent
 * first line", plus a second line. A non-empty parentName replaces the page's localized name. The
 * page's HideDrilldownTitlePrefix setting moves that name out of the title and into the second
 * line.
 */
using AldeLin.Card;
using AldeLin.Model.Configuration;

namespace AldeLin.List
{
    public static class ListTitleHelper
    {
        public static string GetTitle(Page page, Card.Card parentCard, string parentName)
        {
            return GetTitle(page, parentCard, parentName, false);
        }

        public static string GetTitle(Page page, Card.Card parentCard, string parentName, bool withoutPageName)
        {
            // With the prefix hidden, only the first line of the parent card is the title.
            if (page.HideDrilldownTitlePrefix)
            {
                return parentCard.FirstLine;
            }
            // Also returns just the parent's first line when the caller asks to omit the page
            // name.
            if (withoutPageName)
            {
                return parentCard.FirstLine;
            }
            string pageName = page.LocalizedName;
            if (!string.IsNullOrEmpty(parentName))
            {
                pageName = parentName;
            }
            // Example: page "Orders", no parentName and a parent first line of "A-12" give
            // "Orders: A-12".
            return string.Format("{0}: {1}", pageName, parentCard.FirstLine);
        }

        public static string GetSecondLine(Page page, Card.Card parentCard, string parentName)
        {
            if (page.HideDrilldownTitlePrefix)
            {
                if (string.IsNullOrEmpty(parentName))
                {
                    return page.LocalizedName;
                }
                return parentName;
            }
            return string.Format("{0}", parentCard.FirstLine);
        }

        /// <summary>
        /// Overload without a parent card, which returns just the name.
        /// </summary>
        public static string GetTitle(Page page, string parentName)
        {
            if (string.IsNullOrEmpty(parentName))
            {
                return page.LocalizedName;
            }
            return parentName;
        }
    }
}
