/*
 * Builds the string tags that name list and card pages: a page name followed by '_'-prefixed key
 * values, an offline card id in place of the keys when there is one, and a fixed prefix plus the
 * id for favorites. Card and list item tags have each '%' replaced by a space. The static methods
 * differ mainly in where the keys come from: a card, a list item, or filter criteria matched to
 * the page's key fields.
 */
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System.Collections.Generic;
using System.Text;

namespace AldeLin.ListAndCard
{
    public abstract class TagNameHelper
    {
        public static string GetCardTagNameByFilters(Page page, IList<FilterCriteria> predefinedFilters)
        {
            return GetCardTagNameByFilters(null, page, predefinedFilters);
        }

        /// <summary>
        /// Keys follow the page's key field order, and each predefined filter on a key field adds
        /// its real value, so a field with two matching filters adds two values and one with none
        /// adds nothing; for example page 'Order' with key values 10 and A gives 'Order_10_A'.
        /// </summary>
        public static string GetCardTagNameByFilters(Card.Card card, Page page, IList<FilterCriteria> predefinedFilters)
        {
            StringBuilder keys = new StringBuilder();

            if (card != null
                && card.OfflineCardId != null)
            {
                keys.AppendFormat("_{0}", card.OfflineCardId.Value);
            }
            else {
                foreach (Field key in page.KeyFields)
                {
                    foreach (FilterCriteria fc in predefinedFilters)
                    {
                        if (fc.Field == key)
                        {
                            keys.AppendFormat("_{0}", fc.FieldValue.GetReal());
                        }
                    }
                }
            }

            // The page name is added after this replacement, so only the key part is changed.
            keys.Replace("%", " ");
            return string.Format("{0}{1}", page.Name, keys.ToString());
        }

        /// <summary>
        /// withoutPage drops the page name, leaving only the key part starting with '_'; when the
        /// name is included, the '%' replacement covers it too.
        /// </summary>
        public static string GetCardTagNameByCard(Card.Card card, bool withoutPage)
        {
            IList<string> strKeys = card.GetKeys();
            StringBuilder keys = new StringBuilder(withoutPage ? string.Empty : card.Page.Name);

            if (card.OfflineCardId == null)
            {
                foreach (string key in strKeys)
                {
                    keys.AppendFormat("_{0}", key);
                }
            }
            else
            {
                keys.AppendFormat("_{0}", card.OfflineCardId.Value);
            }

            keys.Replace("%", " ");
            return keys.ToString();
        }

        public static string GetCardTagNameByCard(Card.Card card)
        {
            return GetCardTagNameByCard(card, false);
        }

        /// <summary>
        /// Returns only the key part, such as '_10_A', with no page name; the overload below adds
        /// the page name in front.
        /// </summary>
        public static string GetCardTagNameByListItem(ListItem listItem)
        {
            StringBuilder keys = new StringBuilder();

            if (listItem.OfflineCardId == null)
            {
                IList<string> strKeys = listItem.GetKeys();

                foreach (string key in strKeys)
                {
                    keys.AppendFormat("_{0}", key);
                }
            }
            else
            {
                keys.AppendFormat("_{0}", listItem.OfflineCardId.Value);
            }

            keys.Replace("%", " ");
            return keys.ToString();
        }

        public static string GetCardTagNameByListItem(Page page, ListItem listItem)
        {
            return string.Format("{0}{1}", page.Name, GetCardTagNameByListItem(listItem));
        }

        public static string GetListTagNameByPage(Page page)
        {
            return page.Name;
        }

        /// <summary>
        /// Appends the item's field name to the page name and full card tag; for example page
        /// 'Order', a card tagged 'Order_10' and field 'Lines' give 'OrderOrder_10_Lines'.
        /// </summary>
        public static string GetListTagNameByPageAndCardItem(Page page, Card.Card card, CardItem item)
        {
            return string.Format("{0}{1}_{2}", page.Name, GetCardTagNameByCard(card), item.Field.Name);
        }

        /// <summary>
        /// Favorite tags use neither page nor keys, so a list favorite and a card favorite with the
        /// same id still get different tags.
        /// </summary>
        public static string GetListTagNameByFavoriteId(FavoriteId favoriteId)
        {
            return "ListFavorite_" + favoriteId.Value;
        }


        public static string GetCardTagNameByFavoriteId(FavoriteId favoriteId)
        {
            return "CardFavorite_" + favoriteId.Value;
        }
    }
}
