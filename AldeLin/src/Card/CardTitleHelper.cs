using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public static class CardTitleHelper
    {
        /// <summary>
        /// Get the card title
        /// </summary>
        /// <param name="withoutPageName">for modal pages that have the page prefix in the window of the 'modal', by default false</param>
        public static string GetTitle(Card card, bool withoutPageName)
        {
            // FirstLine may be null or empty in this branch; it is returned as it is.
            if (withoutPageName)
                return card.FirstLine;

            //Check the firstline if it contains something. It might be null or empty string.
            //If that is the case it does not make sense to display ':' after the page name
            if (string.IsNullOrEmpty(card.FirstLine))
                return card.Page.LocalizedName;

            //If HideCardTitlePrefix is defined in the page control then it will not be displayed.
            if (card.Page.HideCardTitlePrefix)
                return card.FirstLine;

            // For example, a page named "Customer" with first line "10000" gives "Customer:
            // 10000".
            return string.Format("{0}: {1}", card.Page.LocalizedName, card.FirstLine);
        }

        public static string GetTitle(Page page)
        {
            return page.LocalizedName;
        }
    }
}
