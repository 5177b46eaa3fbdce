using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Offline
{
    /// <summary>
    /// Finds the records behind a card's lookup and flow field items. Build makes a copy of an
    /// offline card for the page script whose lookup and flow field items are HierarchyCardItems
    /// holding the related offline cards, taken from the card cache or the local database, down
    /// to the given depth. The static methods find one related record or list for the screens.
    /// </summary>
    public class CardHierarchyBuilder
    {
        private Card.Card _Card;
        private ChangeLogHierarchyItem _HierarchyItem;
        private CardCache _CardCache;

        /// <summary>
        /// The related cards are read from the local database, which shows no progress, so
        /// progressView is not kept.
        /// </summary>
        public CardHierarchyBuilder(IProgressView progressView, Card.Card card, ChangeLogHierarchyItem hierarchyItem, CardCache cardCache)
        {
            _Card = card;
            _HierarchyItem = hierarchyItem;
            _CardCache = cardCache;
        }

        /// <summary>
        /// Depth 1 adds the directly related cards, depth 2 also theirs. Every card reached is kept
        /// in the card cache, so the script's changes land on the same instances.
        /// </summary>
        public Card.Card Build(int depth)
        {
            return Build(_Card, _HierarchyItem, depth);
        }

        private Card.Card Build(Card.Card card, ChangeLogHierarchyItem hierarchyItem, int depth)
        {
            _CardCache.Add(card, hierarchyItem);
            if (depth <= 0)
                return card;

            var items = new List<CardItem>();
            foreach (var item in card.Items)
            {
                var type = GetHierarchyType(item);
                var relation = item.Relation;
                // Only offline related pages have local data, and a relation can opt out of the
                // scripts.
                if (type == HierarchyType.None || relation.SkipForJavaScript || !GetRelatedCardPage(relation, type).IsOffline)
                {
                    items.Add(item);
                    continue;
                }

                var childHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(card, relation, item.Field, hierarchyItem);
                HierarchyCardItem hierarchyCardItem;
                if (type == HierarchyType.FlowFieldList)
                {
                    var filters = FilterHelper.GetCardPredefinedFilters(card, relation, CardItemValueType.Modified);
                    var childCards = new CardDownloader().LoadCards(relation.RelatedPage, filters)
                        .Select(c => Build(GetCachedCard(c), childHierarchyItem, depth - 1))
                        .ToList();
                    hierarchyCardItem = new HierarchyCardItem(item.Field, childCards);
                }
                else
                {
                    var originalCard = LoadRelatedCard(card, item, type, CardItemValueType.Original, childHierarchyItem, depth - 1);
                    var modifiedCard = item.ValueOriginal.Equals(item.ValueModified)
                        ? originalCard
                        : LoadRelatedCard(card, item, type, CardItemValueType.Modified, childHierarchyItem, depth - 1);
                    hierarchyCardItem = new HierarchyCardItem(item.Field, originalCard, modifiedCard, type);
                }
                hierarchyCardItem.SetRestoredValues(item.ValueOriginal, item.ValueModified);
                hierarchyCardItem.ModificationType = item.ModificationType;
                items.Add(hierarchyCardItem);
            }

            return new Card.Card(card.Page, card.ListPage, items, card.Key, card.OfflineCardId, FillRelatedVisibleValue.No, false);
        }

        /// <summary>
        /// Null when the item has no value or no related record is stored.
        /// </summary>
        private Card.Card LoadRelatedCard(Card.Card card, CardItem item, HierarchyType type, CardItemValueType valueType, ChangeLogHierarchyItem childHierarchyItem, int depth)
        {
            var relation = item.Relation;
            IList<FilterCriteria> filters;
            if (type == HierarchyType.FlowFieldCard)
            {
                filters = FilterHelper.GetCardPredefinedFilters(card, relation, valueType);
            }
            else
            {
                var value = item.GetValue(valueType);
                if (!value.HasValue)
                    return null;
                filters = CollectRelatedFilters(card, relation, valueType, value.GetReal(), CollectAdditionalCodeValues(card, relation, valueType));
            }

            var page = GetRelatedCardPage(relation, type);
            var relatedCard = _CardCache.Get(page, filters);
            if (relatedCard == null)
            {
                try
                {
                    relatedCard = new CardDownloader().Load(page, filters);
                }
                catch (CardNotFoundException)
                {
                    return null;
                }
                _CardCache.Add(relatedCard, childHierarchyItem, filters);
            }
            return Build(relatedCard, childHierarchyItem, depth);
        }

        /// <summary>
        /// A card already in the cache is used instead of the one just loaded.
        /// </summary>
        private Card.Card GetCachedCard(Card.Card card)
        {
            var entry = _CardCache.Get(new UnifiedCardId(card));
            return entry == null ? card : entry.Card;
        }

        /// <summary>
        /// A lookup whose related list page leads to a card page opens that card page.
        /// </summary>
        private static Page GetRelatedCardPage(Relation relation, HierarchyType type)
        {
            return type == HierarchyType.LookupWithCard ? relation.RelatedPage.RelatedPage : relation.RelatedPage;
        }

        #region Static helpers

        public static HierarchyType GetHierarchyType(CardItem cardItem)
        {
            var relation = cardItem.Relation;
            if (relation == null)
                return HierarchyType.None;
            if (relation.IsFlowFieldList)
                return HierarchyType.FlowFieldList;
            if (relation.IsFlowFieldCard)
                return HierarchyType.FlowFieldCard;
            if (relation.IsLookupCard)
                return HierarchyType.LookupWithCard;
            if (relation.IsLookup)
                return HierarchyType.Lookup;
            return HierarchyType.None;
        }

        /// <summary>
        /// The values of the relation's additional code fields on the card, in the relation's
        /// order.
        /// </summary>
        public static List<string> CollectAdditionalCodeValues(Card.Card card, Relation relation, CardItemValueType valueType)
        {
            var values = new List<string>();
            if (relation == null || relation.RelatedPgAdditionalCodeFields == null)
                return values;

            foreach (var additionalCodeField in relation.RelatedPgAdditionalCodeFields)
            {
                var item = card.GetCardItemByField(additionalCodeField.SourceField.Name);
                values.Add(item == null ? null : item.GetValue(valueType).GetReal());
            }
            return values;
        }

        /// <summary>
        /// Filters that find the record a lookup value points to: the relation's own filters, the
        /// code field equal to value, and each additional code field equal to its value.
        /// </summary>
        public static IList<FilterCriteria> CollectRelatedFilters(Card.Card card, CardItem cardItem, CardItemValueType valueType, string value, IList<string> additionalCodeValues)
        {
            return CollectRelatedFilters(card, cardItem.Relation, valueType, value, additionalCodeValues);
        }

        public static IList<FilterCriteria> CollectRelatedFilters(Card.Card card, CardItem cardItem, Relation relation)
        {
            return CollectRelatedFilters(card, relation, CardItemValueType.Modified, cardItem.ValueModified.GetReal(),
                CollectAdditionalCodeValues(card, relation, CardItemValueType.Modified));
        }

        private static IList<FilterCriteria> CollectRelatedFilters(Card.Card card, Relation relation, CardItemValueType valueType, string value, IList<string> additionalCodeValues)
        {
            var filters = FilterHelper.GetCardPredefinedFilters(card, relation, valueType);
            SetFilter(filters, relation.RelatedPgCodeField, value);
            if (relation.RelatedPgAdditionalCodeFields != null && additionalCodeValues != null)
            {
                for (int i = 0; i < relation.RelatedPgAdditionalCodeFields.Count && i < additionalCodeValues.Count; i++)
                {
                    SetFilter(filters, relation.RelatedPgAdditionalCodeFields[i].DestionationField, additionalCodeValues[i]);
                }
            }
            return filters;
        }

        /// <summary>
        /// A relation filter on the same field is replaced by the equality filter.
        /// </summary>
        private static void SetFilter(IList<FilterCriteria> filters, Field field, string value)
        {
            var existing = filters.FirstOrDefault(f => f.Field.Name == field.Name);
            if (existing != null)
                filters.Remove(existing);
            filters.Add(new FilterCriteria(field, FieldValueFactory.CreateWithRealValue(field, value)));
        }

        public static Card.Card DownloadLookupCard(Card.Card card, CardItem cardItem, CardItemValueType valueType, bool isConnectedOffline, IProgressView progressView)
        {
            IList<FilterCriteria> predefinedFilters;
            return DownloadLookupCard(card, cardItem, valueType, false, isConnectedOffline, progressView, out predefinedFilters);
        }

        /// <summary>
        /// Loads or downloads the card a lookup value points to. Opened on the related page, the
        /// card belongs to the related list page; otherwise to its own page.
        /// </summary>
        public static Card.Card DownloadLookupCard(Card.Card card, CardItem cardItem, CardItemValueType valueType, bool onRelatedPage, bool isConnectedOffline,
            IProgressView progressView, out IList<FilterCriteria> predefinedFilters)
        {
            var relation = cardItem.Relation;
            predefinedFilters = CollectRelatedFilters(card, cardItem, valueType, cardItem.GetValue(valueType).GetReal(),
                CollectAdditionalCodeValues(card, relation, valueType));
            var page = GetRelatedCardPage(relation, GetHierarchyType(cardItem));
            return new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
            {
                ListPage = onRelatedPage ? relation.RelatedPage : page,
                Filters = predefinedFilters,
                ProgressView = progressView,
                IsConnectedOffline = isConnectedOffline,
                FillRelatedVisibleValues = true
            }).Current.Card;
        }

        /// <summary>
        /// The first record of the related list page that the lookup value points to; null when
        /// there is none.
        /// </summary>
        public static ListItem DownloadLookupListItem(Card.Card card, CardItem cardItem, CardItemValueType valueType, IProgressView progressView)
        {
            var relation = cardItem.Relation;
            var filters = CollectRelatedFilters(card, cardItem, valueType, cardItem.GetValue(valueType).GetReal(),
                CollectAdditionalCodeValues(card, relation, valueType));
            return new ListDownloader().LoadOrDownload(new ListDownloadParam(relation.RelatedPage)
            {
                ProgressView = progressView,
                PredefinedFilters = filters,
                ConfiguredFilters = new List<FilterCriteria>()
            }).FirstOrDefault();
        }

        public static IList<ListItem> DownloadFlowFieldList(Card.Card card, CardItem cardItem, CardItemValueType valueType, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView)
        {
            var relation = cardItem.Relation;
            return new ListDownloader().LoadOrDownload(new ListDownloadParam(relation.RelatedPage)
            {
                ProgressView = progressView,
                PredefinedFilters = FilterHelper.GetCardPredefinedFilters(card, relation, valueType),
                ConfiguredFilters = new List<FilterCriteria>(),
                ParentCardHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(card, relation, cardItem.Field, parentHierarchyItem)
            });
        }

        public static Card.Card DownloadFlowFieldCard(Card.Card card, CardItem cardItem, CardItemValueType valueType, ChangeLogHierarchyItem parentHierarchyItem,
            bool fillRelatedVisibleValues, bool isConnectedOffline, IProgressView progressView)
        {
            var relation = cardItem.Relation;
            return new CardDownloader().LoadOrDownload(new CardDownloadParam(relation.RelatedPage)
            {
                ListPage = relation.RelatedPage,
                Filters = FilterHelper.GetCardPredefinedFilters(card, relation, valueType),
                ProgressView = progressView,
                IsConnectedOffline = isConnectedOffline,
                FillRelatedVisibleValues = fillRelatedVisibleValues,
                ParentHierarchy = HierarchyItemHelper.CreateCardHierarchyItem(card, relation, cardItem.Field, parentHierarchyItem)
            }).Current.Card;
        }

        #endregion
    }
}
