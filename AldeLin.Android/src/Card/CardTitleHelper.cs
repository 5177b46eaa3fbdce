/*
 * Builds a card's display title: the page's localized name alone when the card has no first line,
 * the first line alone when the page hides the prefix, otherwise "Name: FirstLine".
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Card {
    public static class CardTitleHelper {
        public static string GetTitle(Card card) {
            if (string.IsNullOrEmpty(card.FirstLine)) {
                return card.Page.LocalizedName;
            }

            if (card.Page.HideCardTitlePrefix) {
                return card.FirstLine;
            }

            return string.Format("{0}: {1}", card.Page.LocalizedName, card.FirstLine);
        }

        public static string GetTitle(Page page) {
            return page.LocalizedName;
        }
    }
}
