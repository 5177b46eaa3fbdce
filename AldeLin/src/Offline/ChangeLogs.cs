/*
 * Turns edited cards and change records from the device's script run into ChangeLogItemScript
 * entries, and turns those entries back into flat JSChangeLogItem records. ChangeLogItems keeps an
 * append-only Items list. It fills that list either from a Card's modified items or from a
 * JSChangeLogItem sequence, resolving cards through a CardCache. GetJSChangeLogItems does the
 * reverse: it emits per-field Update records, each followed by its Insert when the entry is a
 * creation, which is the order the JS-based Add expects. ChangeLogItemScript and
 * ChangeLogModifiedValueScript carry the per-card and per-field flags that decide validation and
 * upload.
 */
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.Model;
using AldeLin.Model.Configuration;

using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Offline
{
    /// <summary>
    /// Collects change-log entries in insertion order; every Add overload appends to Items and none
    /// removes or reorders entries.
    /// </summary>
    public class ChangeLogItems
    {
        public List<ChangeLogItemScript> Items { get; private set; }

        public ChangeLogItems() : base()
        {
            Items = new List<ChangeLogItemScript>();
        }
        /// <summary>
        /// Builds a collection holding exactly one entry for card, with no function field or
        /// parameters.
        /// </summary>
        public ChangeLogItems(Card.Card card,
            CLType type,
            bool initChange,
            ChangeLogHierarchyItem hierachyItem,
            ChangeLogHierarchyItem childHierarchyItem,
            Dictionary<string, string> fieldControlCaptions,
            bool fromFieldControl,
            GPSTrackingPosition gps) : this()
        {
            Add(card, null, null, type, hierachyItem, childHierarchyItem, initChange, fieldControlCaptions, fromFieldControl, gps);
        }

        /// <summary>
        /// Builds a collection holding one FunctionCall entry; functionParamFields selects extra
        /// card items to record as function values even when unmodified.
        /// </summary>
        public ChangeLogItems(Card.Card card, Field functionField, IList<Field> functionParamFields,
            bool initChange,
            ChangeLogHierarchyItem hierachyItem,
            ChangeLogHierarchyItem childHierarchyItem,
            Dictionary<string, string> fieldControlCaptions,
            bool fromFieldControl,
            GPSTrackingPosition gps) : this()
        {
            Add(card, functionField, functionParamFields, CLType.FunctionCall, hierachyItem, childHierarchyItem, initChange, fieldControlCaptions, fromFieldControl, gps);
        }

        /// <summary>
        /// Appends one entry for card without hierarchy information or field captions, so no
        /// caption is ever looked up.
        /// </summary>
        public void Add(Card.Card card, CLType type, bool initChange, bool fromFieldControl, GPSTrackingPosition gps)
        {
            Add(card, null, null, type, null, null, initChange, null, fromFieldControl, gps);
        }
        /// <summary>
        /// Creates one entry from the card's current state: its page, offline id and key, plus one
        /// modified-value record per card item that is modified or is a function parameter.
        /// </summary>
        private void Add(Card.Card card, Field functionField, IList<Field> functionParamFields,
            CLType type,
            ChangeLogHierarchyItem hierachyItem,
            ChangeLogHierarchyItem childHierarchyItem,
            bool initChange,
            Dictionary<string, string> fieldControlCaptions,
            bool fromFieldControl,
            GPSTrackingPosition gps)
        {
            // Entry-level upload is true unless the call comes from a field control with a
            // function field, in which case the function field's UploadOperationResult decides;
            // for example fromFieldControl false gives true regardless of functionField.
            ChangeLogItemScript clItem = new ChangeLogItemScript()
            {
                PageName = card.Page.Name,
                CardId = card.OfflineCardId,
                Type = type,
                FunctionField = functionField,
                HierarchyItem = hierachyItem,
                ChildHierarchyItem = childHierarchyItem,
                IsUploadNeeded = fromFieldControl && functionField != null ? functionField.UploadOperationResult : true,
                ValidationNeeded = true,
                CardKey = card.Key,
                IsInitial = initChange,
                GPSPosition = gps
            };

            // Captions are only attached to initial changes; a field missing from the dictionary
            // leaves FunctionFieldCaption null because TryGetValue outputs null on a miss.
            if (initChange && functionField != null && fieldControlCaptions != null)
            {
                string caption;
                fieldControlCaptions.TryGetValue(functionField.Name, out caption);
                clItem.FunctionFieldCaption = caption;
            }

            foreach (CardItem item in card.Items)
            {
                // functionParamFields is only consulted when type is FunctionCall, and parameters
                // are matched to card items by field name.
                bool isFunctionParam = type == CLType.FunctionCall && functionParamFields.Any(f => f.Name == item.Field.Name);                
                bool isModified = item.IsModified;
                if (isModified || isFunctionParam)
                {
                    // Field-level upload is only ever true for initial changes, and then only when
                    // the value was not set by an operation and the new value is not null.
                    ChangeLogModifiedValueScript modifiedValue = new ChangeLogModifiedValueScript()
                    {
                        FieldName = item.Field.Name,
                        IsUploadNeeded = initChange ? item.ModificationType != CardItemModificationType.ByOperation && !item.ValueModified.IsNull : false,
                        OriginalValue = item.ValueOriginal.GetRealNullable(),
                        OriginalVisibleValue = item.GetOriginalVisibleValue(false),
                        NewValue = item.ValueModified.GetRealNullable(),
                        NewVisibleValue = item.GetVisibleValue(false),
                        ValidationNeeded = true
                    };

                    if (initChange && fieldControlCaptions != null)
                    {
                        string caption;
                        fieldControlCaptions.TryGetValue(item.Field.Name, out caption);
                        modifiedValue.FieldCaption = caption;
                    }

                    //field's value was changed
                    if (isModified)
                    {
                        clItem.ModifiedValues.Add(modifiedValue);
                    }

                    // A field that is both modified and a function parameter has the same
                    // ChangeLogModifiedValueScript instance in both lists, so editing one affects
                    // the other.
                    if (isFunctionParam)
                    {
                        clItem.FunctionValues.Add(modifiedValue);
                    }
                }
            }
            Items.Add(clItem);
        }

        /// <summary>
        /// Replays change records from a script run against cardCache, creating, loading or
        /// updating cards there, and appends one entry for each Insert, Delete or Update record
        /// that is not folded into a later Insert.
        /// </summary>
        public void Add(CardCache cardCache, 
            UnifiedCardId rootId,
            ChangeLogHierarchyItem parentierarchyItem,
            IList<JSChangeLogItem> jsChangeLogItems,
            Dictionary<string,string> fieldControlCaptions)
        {
            for (int i = 0; i < jsChangeLogItems.Count; i++)
            {
                JSChangeLogItem jsChangeLogItem = jsChangeLogItems[i];

                // Records of any other type are skipped and produce no entry.
                if (jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Insert ||
                     jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Update ||
                     jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Delete)
                {
                    // if the JSChangeLogItemTypeEnum is Update then check if there is not an insert before the update in the current jsChangeLogItems range
                    // do not process the update as it will be processed in the insert action
                    if (jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Update && jsChangeLogItems.Skip(i + 1).Any(cl => cl.OfflineCardId == jsChangeLogItem.OfflineCardId && cl.Type == JSChangeLogItemTypeEnum.Insert))
                        continue;

                    // This id keys every cardCache lookup for the record, and HierarchyItemHelper
                    // receives it too.
                    UnifiedCardId cardId = new UnifiedCardId(jsChangeLogItem);
                    Page page = SessionManager.Instance.Configuration.GetPageByName(jsChangeLogItem.PageName);
                    List<ChangeLogModifiedValueScript> modifiedValues = new List<ChangeLogModifiedValueScript>();
                    bool uploadNeeded = false;
                    string deletedCardKey = null;

                    if (jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Insert)
                    {
                        // Collects the Update records that precede this Insert for the same card;
                        // for example with [Update 5 A, Update 5 B, Insert 5], the Insert at i = 2
                        // gathers both updates, which were skipped earlier.
                        IEnumerable<JSChangeLogItem> changes = jsChangeLogItems.Take(i).Where(cl => cl.OfflineCardId == jsChangeLogItem.OfflineCardId && cl.Type == JSChangeLogItemTypeEnum.Update);
                        List<FilterCriteria> filter = new List<FilterCriteria>();
                        foreach (JSChangeLogItem change in changes)
                        {
                            Field field = page.GetFieldByName(change.FieldName);
                            // The preceding updates double as field/value criteria, which
                            // CreateOfflineCard receives when the card is not already cached.
                            filter.Add(new FilterCriteria(field, Card.FieldValues.FieldValueFactory.CreateWithRealValue(field, change.NewValue)));
                        }

                        CardCacheEntry cardCacheEntry = cardCache.Get(cardId);
                        Card.Card newCard;
                        // A cached card is reused as is, so the criteria above are only used when
                        // the card has to be created.
                        if (cardCacheEntry != null)
                        {
                            newCard = cardCacheEntry.Card;
                        }
                        else
                        {
                            newCard = CardCreator.CreateOfflineCard(page, filter, cardId.CardId);
                            cardCache.Add(newCard, null, CardModificationType.Creation);
                        }
                        // The creation is uploaded when the record is initial or the page uploads
                        // insertion operations; each folded update then becomes a modified value
                        // of the new card.
                        uploadNeeded = jsChangeLogItem.IsInitial || newCard.Page.UploadInsertionOperation;
                        foreach (JSChangeLogItem change in changes)
                        {
                            CardItem item = newCard.GetCardItemByField(change.FieldName);
                            modifiedValues.Add(CreateNewModifiedValue(item, change.Validate, change.ProcessedIndex, change.IsInitial, fieldControlCaptions));
                        }
					}
                    else if (jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Delete)
                    {
                        CardCacheEntry cardCacheEntry = cardCache.Get(cardId);
                        Card.Card cardToDelete;
                        if (cardCacheEntry != null)
                        {
                            cardToDelete = cardCacheEntry.Card;
                        }
                        else
                        {
                            // A card missing from the cache is loaded from the local store,
                            // restricted to non-deleted cards, and the first result is used.
                            CardDownloader downloader = new CardDownloader();
                            cardToDelete = downloader.Load(new CardLoadParam(page, new OfflineCardId(jsChangeLogItem.OfflineCardId))
                            {
                                FillRelatedVisibleValues = false,
                                NotDeletedOnly = true
                            }).Current.Card;
                        }

                        // The key is read before the card is registered in the cache as a
                        // deletion, and it is stored as CardKey on the entry.
                        deletedCardKey = cardToDelete.Key;
                        cardCache.Add(cardToDelete, null, CardModificationType.Deletion);
                        uploadNeeded = jsChangeLogItem.IsInitial || cardToDelete.Page.UploadDeletionOperation;
                    }
                    else if (jsChangeLogItem.Type == JSChangeLogItemTypeEnum.Update)
                    {
                        CardCacheEntry cardCacheEntry = cardCache.Get(cardId);
                        Card.Card card;
                        if (cardCacheEntry != null)
                        {
                            card = cardCacheEntry.Card;
                        }
                        else
                        {
                            CardDownloader downloader = new CardDownloader();
                            card = downloader.Load(new CardLoadParam(page, new OfflineCardId(jsChangeLogItem.OfflineCardId))
                            {
                                FillRelatedVisibleValues = false,
                                NotDeletedOnly = true
                            }).Current.Card;
                        }

                        // Despite the variable name, updates also record the card's key as CardKey
                        // on the entry.
                        deletedCardKey = card.Key;
                        cardCache.Add(card, null, CardModificationType.Update);
                        CardItem item = card.GetCardItemByField(jsChangeLogItem.FieldName);
                        string originalValue = item.ValueOriginal.GetRealNullable();
                        //originalvalue must be set, since it might have been burned
                        if (originalValue == string.Empty)
                        {
                            // An empty original on a numeric field becomes "0"; for example an
                            // Integer field with original "" and new "5" is restored as "0" to
                            // "5", while other field types keep the empty string.
                            if (item.Field.IsInteger || item.Field.IsDecimal)
                            {
                                originalValue = "0";
                            }
                        }
                        // Writes the original and new values back into the card item, so the
                        // modified-value record built next reads them from the item.
                        item.SetRestoredValues(originalValue, jsChangeLogItem.NewValue, false);
                        modifiedValues.Add(CreateNewModifiedValue(item, jsChangeLogItem.Validate, jsChangeLogItem.ProcessedIndex, jsChangeLogItem.IsInitial, fieldControlCaptions));
                        
                        // Relations are refreshed only after the field value has been restored, so
                        // they see the new value.
                        card.UpdateRelations();

                        // Single-field updates are always marked for upload at entry level;
                        // field-level upload is decided separately in CreateNewModifiedValue.
                        uploadNeeded = true;
                    }

                    // An OfflineCardId of 0 means no id, so CardId is left null;
                    // GetJSChangeLogItems maps null back to 0.
                    ChangeLogItemScript logItem = new ChangeLogItemScript()
                    {
                        PageName = jsChangeLogItem.PageName,
                        CardId = jsChangeLogItem.OfflineCardId == 0 ? null : new OfflineCardId(jsChangeLogItem.OfflineCardId),
                        CardKey = deletedCardKey,
                        Type = ConvertType(jsChangeLogItem.Type),
                        ModifiedValues = modifiedValues,
						IsUploadNeeded = uploadNeeded,
                        HierarchyItem = HierarchyItemHelper.CalculateHierarchyItem(cardCache, rootId, cardId, jsChangeLogItem, parentierarchyItem),
                        ValidationNeeded = jsChangeLogItem.Validate,
                        ProcessedIndex = jsChangeLogItem.ProcessedIndex,
                        IsInitial = jsChangeLogItem.IsInitial
                    };

                    // Each branch above either found the card in cardCache or added it, so the
                    // cache entry is expected here and receives the same hierarchy item as the log
                    // entry.
                    cardCache.Get(cardId).HierarchyItem = logItem.HierarchyItem;

                    Items.Add(logItem);
                }
            }
        }

        public void Add(IEnumerable<ChangeLogItemScript> items)
        {
            Items.AddRange(items);
        }

        /// <summary>
        /// Flattens Items back into script records; Creation, Update and Deletion entries are
        /// emitted, and entries of any other type, such as FunctionCall, produce nothing.
        /// </summary>
        public List<JSChangeLogItem> GetJSChangeLogItems()
        {
            List<JSChangeLogItem> retVal = new List<JSChangeLogItem>();
            foreach (ChangeLogItemScript item in Items)
            {
                // A null CardId becomes 0, the same value the JS-based Add treats as no id.
                int cardId = (item.CardId == null) ? 0 : item.CardId.Value;

                if (item.Type == CLType.Creation)
                {
                    // Field updates are emitted before their Insert, matching the order in which
                    // the JS-based Add folds preceding updates into an insert.
                    retVal.AddRange(GetUpdateChangeLogItems(item, cardId));
                    retVal.Add(
                        new JSChangeLogItem()
                        {
                            Type = JSChangeLogItemTypeEnum.Insert,
                            OfflineCardId = cardId,
                            PageName = item.PageName,
                            Validate = item.ValidationNeeded,
                            ProcessedIndex = item.ProcessedIndex
                        }
                    );
                }
                else if (item.Type == CLType.Update)
                {
                    retVal.AddRange(GetUpdateChangeLogItems(item, cardId));
                }
                else if (item.Type == CLType.Deletion)
                {
                    retVal.Add(
                        new JSChangeLogItem()
                        {
                            Type = JSChangeLogItemTypeEnum.Delete,
                            OfflineCardId = cardId,
                            PageName = item.PageName,
                            Validate = item.ValidationNeeded,
                            ProcessedIndex = item.ProcessedIndex
                        }
                    );
                }
            }
            return retVal;
        }

        /// <summary>
        /// Emits one Update record per modified value; Validate and ProcessedIndex come from the
        /// value, not the entry.
        /// </summary>
        private static List<JSChangeLogItem> GetUpdateChangeLogItems(ChangeLogItemScript item, int cardId)
        {
            List<JSChangeLogItem> retVal = new List<JSChangeLogItem>();
            foreach (ChangeLogModifiedValueScript value in item.ModifiedValues)
            {
                retVal.Add(new JSChangeLogItem()
                {
                    Type = JSChangeLogItemTypeEnum.Update,
                    OfflineCardId = cardId,
                    PageName = item.PageName,
                    FieldName = value.FieldName,
                    OriginalValue = value.OriginalValue,
                    NewValue = value.NewValue,
                    Validate = value.ValidationNeeded,
                    ProcessedIndex = value.ProcessedIndex
                }
                );
            }
            return retVal;
        }

        /// <summary>
        /// Any type other than the three listed falls back to Update.
        /// </summary>
        private static CLType ConvertType(JSChangeLogItemTypeEnum type)
        {
            switch (type)
            {
                case JSChangeLogItemTypeEnum.Update:
                    return CLType.Update;
                case JSChangeLogItemTypeEnum.Delete:
                    return CLType.Deletion;
                case JSChangeLogItemTypeEnum.Insert:
                    return CLType.Creation;
                default:
                    return CLType.Update;
            }
        }

        /// <summary>
        /// Builds a modified-value record from the card item's current original and modified
        /// values; it is used for both folded insert updates and single updates.
        /// </summary>
        private static ChangeLogModifiedValueScript CreateNewModifiedValue(CardItem cardItem, bool validationNeeded, int processedIndex, bool initial, Dictionary<string, string> fieldControlCaptions)
        {
            // A field is uploaded only when it is initial or its field uploads operation results,
            // is not a field control, and has a non-null new value; for example a non-initial
            // field-control item is never uploaded.
            ChangeLogModifiedValueScript change = new ChangeLogModifiedValueScript()
            {
                FieldName = cardItem.Field.Name,
                IsUploadNeeded = (initial || cardItem.Field.UploadOperationResult) && cardItem.Field.MobileType != MobileType.FieldControl && !cardItem.ValueModified.IsNull,
                OriginalValue = cardItem.ValueOriginal.GetRealNullable(),
                OriginalVisibleValue = cardItem.GetOriginalVisibleValue(),
                NewValue = cardItem.ValueModified.GetRealNullable(),
                NewVisibleValue = cardItem.GetVisibleValue(),
                ValidationNeeded = validationNeeded,
                ProcessedIndex = processedIndex
            };

            // As in the private Add, captions apply only to initial changes, and a missing name
            // yields a null caption.
            if (initial && fieldControlCaptions  != null)
            {
                string caption;
                fieldControlCaptions.TryGetValue(cardItem.Field.Name, out caption);
                change.FieldCaption = caption;
            }
            return change;
        }
    }

    /// <summary>
    /// Change-log entry with script-specific data: per-field modified values, function-call values,
    /// hierarchy placement and the index and flags from the script run.
    /// </summary>
    public class ChangeLogItemScript : ChangeLogItem, IChangeLogItem<ChangeLogModifiedValueScript>
    {
        public bool ValidationNeeded { get; set; }

        public IList<ChangeLogModifiedValueScript> ModifiedValues { get; set; }

        public ChangeLogHierarchyItem HierarchyItem { get; set; }

        public ChangeLogHierarchyItem ChildHierarchyItem { get; set; }

        public IList<ChangeLogModifiedValueScript> FunctionValues { get; set; }

        public Field FunctionField { get; set; }

        public string FunctionFieldCaption { get; set; }

        public int ProcessedIndex { get; set; }

        public bool IsInitial { get; set; }

        /// <summary>
        /// True only when the entry itself needs upload and at least one modified value does; an
        /// entry with no modified values, such as a deletion, therefore returns false.
        /// </summary>
        public bool IsUploadNeededFull
        {
            get
            {
                if (!IsUploadNeeded)
                    return false;

                if (ModifiedValues.Any(mv => mv.IsUploadNeeded))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns a new filtered list on every read, so adding to it does not change
        /// ModifiedValues.
        /// </summary>
        public IList<ChangeLogModifiedValueScript> ModifiedValuesForUpload
        {
            get
            {
                return ModifiedValues.Where(mv => mv.IsUploadNeeded).ToList();
            }
        }

        /// <summary>
        /// A new UnifiedCardId is built from this entry on every read.
        /// </summary>
        public UnifiedCardId UnifiedCardId { get { return new UnifiedCardId(this); } }

        /// <summary>
        /// Starts with empty value lists, upload enabled and no error; the Add paths above override
        /// IsUploadNeeded explicitly.
        /// </summary>
        public ChangeLogItemScript() : base()
        {
            ModifiedValues = new List<ChangeLogModifiedValueScript>();
            FunctionValues = new List<ChangeLogModifiedValueScript>();
            IsUploadNeeded = true;
            ErrorType = CLErrorType.NoError;
        }

        /// <summary>
        /// Appends the initial flag to the base description.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + string.Format(", = isInitial {0}", IsInitial);
        }
    }

    /// <summary>
    /// Plain data holder for one filter criterion tied to a change-log entry by ChangeLogItemId.
    /// </summary>
    public class ChangeLogListRefreshFilter
    {
        public int ChangeLogItemId { get; set; }
        public string FieldName { get; set; }
        public bool IsPredefined { get; set; }
        public string Value { get; set; }
        public FilterSearchType SearchType { get; set; }
        public CriteriaFilterType FilterType { get; set; }
    }
    /// <summary>
    /// Base per-field change record: stored and display values before and after, caption and upload
    /// flag.
    /// </summary>
    public class ChangeLogModifiedValue
    {
        public int ChangeLogItemId { get; set; }
        public string FieldName { get; set; }
        public string OriginalValue { get; set; }
        public string OriginalVisibleValue { get; set; }
        public string NewValue { get; set; }
        public string NewVisibleValue { get; set; }
        public string FieldCaption { get; set; }
        public bool IsUploadNeeded { get; set; }
    }

    /// <summary>
    /// Adds Key and LineNo to the field change record.
    /// </summary>
    public class ChangeLogModifiedValueUploaded : ChangeLogModifiedValue
    {
        public string Key { get; set; }
        public int LineNo { get; set; }
    }

    public class ChangeLogModifiedValueScript: ChangeLogModifiedValue
    {
        public bool ValidationNeeded { get; set; }
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// Upload defaults to true; both builders in ChangeLogItems set it explicitly.
        /// </summary>
        public ChangeLogModifiedValueScript()
        {
            IsUploadNeeded = true;
        }
    }
}
