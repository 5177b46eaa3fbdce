/*
 * Applies configured field operations to an offline card when it is created, updated or deleted,
 * and gathers every card it touches into a CardCache that the public methods return. A change to
 * one card item starts a cascade in UpdateCardItem: lookups copy values from a related card or
 * from the same card, group operations aggregate values of related cards, multiplications combine
 * factors, Subtraction and NegAdjmt operations move quantities on related offline cards, and the
 * line amount is recomputed. Every value is written through StoreModifiedValue, and each item it
 * reports as changed is fed back into UpdateCardItem, so a cascade runs until no step stores
 * anything new. GetRelatedCard and GetRelatedCards prefer instances already in the cache, so
 * repeated adjustments land on one object. Quantities already moved are remembered per card field
 * across calls for the executor's lifetime.
 */
using AldeLin.Model.Configuration;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Offline
{
    /// <summary>
    /// State is kept between calls: each public card method resets the cache, but the recorded
    /// pos/neg quantities and the timestamp stay for the life of the instance.
    /// </summary>
    public class OperationExecutor
    {
        /// <summary>
        /// Remembers the last quantity seen for one card field, keyed by page, offline id, field
        /// name and the relation field and stock field it moves. Repeated passes over the same field
        /// then adjust each stock only by the change since the previous pass.
        /// </summary>
        private class PosNegAdjustation
        {
            public Field Field { get; set; }
            /// <summary>
            /// The quantity recorded by the previous HandlePosNegRepetition call for this key; null
            /// is a recorded value too, so a change from null to null counts as no change.
            /// </summary>
            public double? New;
        }

        /// <summary>
        /// Cards changed by the current public call: the card passed in is added first, and related
        /// cards are added once each by StoreAdjustedCard as they are adjusted. GetRelatedCard and
        /// GetRelatedCards hand out these instances in place of freshly loaded ones.
        /// </summary>
        private CardCache _AdjustedCards;
        /// <summary>
        /// Keyed by CreateCardItemIdentifier plus the relation field name and the destination field
        /// name. Nothing in this class removes entries, so a key recorded in one call still turns
        /// later calls for the same card field into difference-only adjustments.
        /// </summary>
        private Dictionary<string, PosNegAdjustation> _PosNegAdjustedCards;
        /// <summary>
        /// Fixed when the executor is built; GetConstOperationValue stamps every date operation
        /// from it, so all such values written by one instance carry the same moment.
        /// </summary>
        private DateTime _CurrentTime;

        public OperationExecutor()
        {
            _AdjustedCards = new CardCache();
            _PosNegAdjustedCards = new Dictionary<string, PosNegAdjustation>();
            _CurrentTime = DateTime.Now;
        }

        /// <summary>
        /// Clears the cache so it holds only this call's cards, registers the new card as a
        /// Creation, copies creation defaults from an offline parent card, then runs the cascade
        /// for each modified item. The returned cache is the executor's own field, so a later call
        /// on the same executor clears it.
        /// </summary>
        public CardCache CreateCard(Card.Card card, ChangeLogHierarchyItem hierachyItem)
        {
            _AdjustedCards.Clear();
            _AdjustedCards.Add(card, hierachyItem, CardModificationType.Creation);

            SetCreationDefaults(card, hierachyItem);

            UpdateCardItems(card, card.GetModifiedItems());

            return _AdjustedCards;
        }

        /// <summary>
        /// Same as CreateCard without the creation defaults; the card is registered as an Update.
        /// </summary>
        public CardCache UpdateCard(Card.Card card, ChangeLogHierarchyItem hierachyItem)
        {
            _AdjustedCards.Clear();
            _AdjustedCards.Add(card, hierachyItem, CardModificationType.Update);

            UpdateCardItems(card, card.GetModifiedItems());

            return _AdjustedCards;
        }

        /// <summary>
        /// Registers the card as a Deletion and reverses the quantities it moved on related offline
        /// cards. No cascade runs on the adjusted cards: their items are stored but never passed to
        /// UpdateCardItem.
        /// </summary>
        public CardCache DeleteCard(Card.Card card, ChangeLogHierarchyItem hierachyItem)
        {
            _AdjustedCards.Clear();
            _AdjustedCards.Add(card, hierachyItem, CardModificationType.Deletion);

            MakePosNegAdjustmentByDeletion(card);

            return _AdjustedCards;
        }

        private void UpdateCardItems(Card.Card card, IList<CardItem> modifiedItems)
        {
            Trace.LogInfo("UpdateCardItems: called");

            // The clones are taken before any item is processed. A cascade from one item can
            // rewrite a later item of the list, so each item gets its clone's value and
            // modification type written back just before its own cascade runs.
            List<CardItem> modifiedClones = modifiedItems.Select(ci => ci.Clone()).ToList();

            for (int i = 0; i < modifiedItems.Count; i++)
            {
                var modifiedItem = modifiedItems[i];
                var modifiedClone = modifiedClones[i];

                modifiedItem.SetTextReal(modifiedClone.ValueModified.GetRealNullable());
                modifiedItem.ModificationType = modifiedClone.ModificationType;

                UpdateCardItem(card, modifiedItem);
            }
        }

        /// <summary>
        /// Runs the cascade steps for one changed item in a fixed order, recursing into
        /// UpdateCardItem for every item a step stores. Most steps are loops: a call returns one
        /// changed item plus the operation or field that produced it, the recursion handles that
        /// item, and the next call resumes after it. A call that stores nothing returns null or an
        /// empty list and leaves its out values null, so the next step starts from its beginning.
        /// Steps 2 and 11 may recurse with a related card instead of this one.
        /// </summary>
        private void UpdateCardItem(Card.Card card, CardItem modifiedItem)
        {
            Trace.LogInfo("UpdateCardItem: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");

            Operation lastOperation = null;
            CardItem changedItem;

            // Step 1: the modified field's own lookup operations, read from this same card and
            // page.
            IList<Operation> operations = modifiedItem.Field.GetFieldOperations(OperationType.TransferFieldsLookup);
            while ((changedItem = SetLookupValues(card, modifiedItem, card, card.Page, operations, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            // Step 2: a new lookup value moves Subtraction and NegAdjmt quantities from the
            // previously related card to the newly related one, and each adjusted item cascades on
            // its own card. lastOperation is null here because the loop above exits only after a
            // call that set its out value to null.
            IList<KeyValuePair<Card.Card, CardItem>> posNegChanged;
            while ((posNegChanged = MakePosNegAdjustmentByRelatedPageChange(card, modifiedItem, lastOperation, out lastOperation)).Count > 0)
            {
                foreach (KeyValuePair<Card.Card, CardItem> posNegChange in posNegChanged)
                {
                    UpdateCardItem(posNegChange.Key, posNegChange.Value);
                }
            }

            // Step 3: relation fields whose conditions use the modified field are emptied.
            Field lastField = null;
            while ((changedItem = ClearRelationByConditionSource(card, modifiedItem, lastField, out lastField)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            // Steps 4 and 5: lookups through the relation the modified field now selects, then
            // page-level lookups whose destination is the modified field.
            lastOperation = null;
            while ((changedItem = SetLookupValuesRelated(card, modifiedItem, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            lastOperation = null;
            while ((changedItem = SetLookupValuesLocal(card, modifiedItem, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            // Steps 6 to 8 recompute Avg, Sum, Min, Max and Count values: through the modified
            // field's relation, through relations filtered by the modified field, and from
            // page-level operations on the same card.
            lastOperation = null;
            while ((changedItem = ApplyGroupOperationsByRelationChange(card, modifiedItem, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            lastOperation = null;
            lastField = null;
            while ((changedItem = ApplyGroupOperationsByFilterFieldChange(card, modifiedItem, lastField, out lastField, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            lastOperation = null;
            while ((changedItem = ApplyGroupOperationsLocal(card, modifiedItem, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            // Steps 9 and 10 recompute multiplied values: first for the factors brought in by the
            // modified relation field, then, once, for a field that was itself just written by an
            // operation.
            lastOperation = null;
            while ((changedItem = ApplyMultiplicationByRelationChange(card, modifiedItem, lastOperation, out lastOperation)) != null)
            {
                UpdateCardItem(card, changedItem);
            }

            if ((changedItem = ApplyMultiplicationByFieldChange(card, modifiedItem)) != null)
            {
                UpdateCardItem(card, changedItem);
            }
            
            // Step 11: a changed quantity moves the destination values on the related offline
            // cards by its difference.
            lastOperation = null;
            lastField = null;
            IList<KeyValuePair<Card.Card, CardItem>> relatedChanged;
            while ((relatedChanged = MakePosNegAdjustmentByFieldChange(card, modifiedItem, lastField, out lastField,
                lastOperation, out lastOperation)).Count > 0)
            {
                foreach (var relatedChange in relatedChanged)
                {
                    UpdateCardItem(relatedChange.Key, relatedChange.Value);
                }
            }

            // Step 12 runs last, so the line amount is computed from unit price, quantity and
            // discount after every other step has settled them.
            CardItem lineCardItem = FixLineAmount(card, modifiedItem);
            if (lineCardItem != null)
            {
                UpdateCardItem(card, lineCardItem);
            }
        }

        /// <summary>
        /// Recomputes the line amount as unit price × quantity × (100 − discount percent) / 100 and
        /// returns its item only when the store reports a change. A price of 12.5, a quantity of 4
        /// and a discount of 10 give 50 × 0.9 = 45; without a discount field the result is 50. A
        /// page lacking a unit price, quantity or line amount field is left as it is.
        /// </summary>
        private CardItem FixLineAmount(Card.Card card, CardItem modifiedItem)
        {
            Trace.LogInfo("FixLineAmount: called");

            // A change to the line amount itself does not trigger a recomputation, so the
            // recursive call on a stored line amount stops here.
            if (modifiedItem.Field.IsLineAmount)
                return null;

            CardItem unitPriceCardItem = null;
            CardItem quantityCardItem = null;
            CardItem discountPercentCardItem = null;
            CardItem lineAmountCardItem = null;
            // Each role takes the last item flagged for it; because of the else-if chain an item
            // flagged for several roles counts only for the first of unit price, quantity,
            // discount percent and line amount.
            foreach (CardItem cardItem in card.Items)
            {
                if (cardItem.Field.IsUnitPrice)
                {
                    unitPriceCardItem = cardItem;
                }
                else if (cardItem.Field.IsQuantity)
                {
                    quantityCardItem = cardItem;
                }
                else if (cardItem.Field.IsDiscountPercent)
                {
                    discountPercentCardItem = cardItem;
                }
                else if (cardItem.Field.IsLineAmount)
                {
                    lineAmountCardItem = cardItem;
                }
            }

            if (unitPriceCardItem == null || quantityCardItem == null || lineAmountCardItem == null)
            {
                return null;
            }

            // An IsNull unit price or quantity clears the line amount; one that is not IsNull but
            // has no value sets it to 0 instead.
            if (unitPriceCardItem.ValueModified.IsNull || quantityCardItem.ValueModified.IsNull)
            {
                if (StoreModifiedNumber(lineAmountCardItem, null))
                {
                    return lineAmountCardItem;
                }
                return null;
            }

            if (!unitPriceCardItem.ValueModified.HasValue || !quantityCardItem.ValueModified.HasValue)
            {
                if (StoreModifiedNumber(lineAmountCardItem, 0))
                {
                    return lineAmountCardItem;
                }
                return null;
            }

            // When none of the inputs is modified, the stored line amount is kept.
            if (!unitPriceCardItem.IsModified && !quantityCardItem.IsModified && (discountPercentCardItem == null || !discountPercentCardItem.IsModified))
            {
                return null;
            }

            double? sum = unitPriceCardItem.GetDouble();
            double? quantity = quantityCardItem.GetDouble();
            double? mul = MultipleNullableDoubles(sum, quantity);

            // An IsNull discount clears the result; a discount without a value leaves the
            // undiscounted product; otherwise (100 − discount) / 100 scales it, so 25 gives a
            // factor of 0.75.
            if (discountPercentCardItem != null)
            {
                if (discountPercentCardItem.ValueModified.IsNull)
                {
                    mul = null;
                }
                else if (discountPercentCardItem.ValueModified.HasValue)
                {
                    double? discountPercent = discountPercentCardItem.GetDouble();
                    double? percentMul = DivideNullableDoubles(SubtractNullableDoubles(100, discountPercent), 100);
                    mul = MultipleNullableDoubles(mul, percentMul);
                }
            }

            if (StoreModifiedNumber(lineAmountCardItem, mul))
            {
                return lineAmountCardItem;
            }

            return null;
        }

        /// <summary>
        /// Applies the parent relation's TransferFieldsCreating operations: each writes into the
        /// new card's DestField either the parent card's SourceField value (Field filter) or a
        /// constant. The relation is the one numbered RelationNo on the parent page field the
        /// hierarchy names. Store results are ignored, so an unchanged default is simply left.
        /// </summary>
        private void SetCreationDefaults(Card.Card card, ChangeLogHierarchyItem hierarchyItem)
        {
            Trace.LogInfo("SetCreationDefaults: called");

            // The defaults come from a parent card: a card created on a list of its own has none
            // (its parent hierarchy is the list, without a card id).
            if (hierarchyItem == null || hierarchyItem.ParentHierarchy?.UnifiedCardId == null || !hierarchyItem.ParentHierarchy.UnifiedCardId.IsOffline)
            {
                return;
            }

            Page parentPage = SessionManager.Instance.Configuration.GetPageByName(hierarchyItem.ParentHierarchy.PageName);
            Relation relation = parentPage.GetFieldByName(hierarchyItem.ParentHierarchy.FieldName).Relations[hierarchyItem.ParentHierarchy.RelationNo];
            Card.Card parentCard = null;
            foreach (var operation in relation.GetOperationsByType(OperationType.TransferFieldsCreating))
            {
                Field field = card.Page.GetFieldByName(operation.DestField.Name);
                CardItem item = card.Items[field.Index];

                string value;
                if (operation.FilterType == FilterType.Field)
                {
                    // The parent card is loaded at most once, on the first Field-filter operation;
                    // constant operations never need it.
                    if (parentCard == null)
                    {
                        parentCard = new CardDownloader().Load(new CardLoadParam(parentPage, hierarchyItem.ParentHierarchy.UnifiedCardId.CardId)
                        {
                            FillRelatedVisibleValues = true,
                            NotDeletedOnly = true
                        }).Current.Card;
                    }
                    value = parentCard.Items[operation.SourceField.Index].ValueModified.GetRealNullable();
                }
                else
                {
                    value = GetConstOperationValue(operation, operation.SourceField);
                }

                // A unit price is converted by the card's currency before it is stored; any other
                // value, or one with no conversion, is stored as the raw string.
                double? unitPrice = FixUnitPriceByCurrency(value, card, item );
                if (unitPrice != null)
                {
                    StoreModifiedNumber(item, unitPrice.Value);
                }
                else
                {
                    StoreModifiedValue(item, value);
                }
            }
        }

        /// <summary>
        /// Runs the lookup operations of the relation the modified field now selects, writing
        /// values from the related card into this card. The related card is loaded only for an
        /// offline related page; for an online page, or when the field is empty, relatedCard stays
        /// null and SetLookupValues writes "" or null as described there.
        /// </summary>
        private CardItem SetLookupValuesRelated(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("SetLookupValuesRelated: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;

            Relation relation = card.GetRelationForField(modifiedItem.Field, CardItemValueType.Modified, true);
            if (relation == null || relation.IsLookup == false)
            {
                return null;
            }

            IList<Operation> operations = relation.Operations.Where(op => op.Type == OperationType.TransferFieldsLookup).ToList();
            if (operations.Count == 0)
            {
                return null;
            }

            Card.Card relatedCard = null;
            if (relation.RelatedPage.IsOffline)
            {
                relatedCard = GetRelatedCard(card, relation, card.Items[modifiedItem.Field.Index].ValueModified);
            }
            
            return SetLookupValues(card, modifiedItem, relatedCard, relation.RelatedPage, operations, lastOperation, out currentOperation);
        }

        /// <summary>
        /// Runs page-level lookups whose destination is the modified field, reading from this same
        /// card.
        /// </summary>
        private CardItem SetLookupValuesLocal(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("SetLookupValuesLocal: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;

            IList<Operation> operations = card.Page.GetPageOperationsForDestinationField(modifiedItem.Field, new List<OperationType> { OperationType.TransferFieldsLookup });
            if (operations.Count == 0)
            {
                return null;
            }

            return SetLookupValues(card, modifiedItem, card, card.Page, operations, lastOperation, out currentOperation);
        }

        /// <summary>
        /// Applies the lookup operations after lastOperation and returns the first item whose store
        /// reports a change, with that operation in currentOperation, or null when none changed.
        /// Each operation writes into this card's item for SourceField and reads the related card's
        /// item for DestField, each found by name on its own page. Operations up to and including
        /// lastOperation are skipped, so a lastOperation absent from the list skips them all.
        /// </summary>
        private CardItem SetLookupValues(Card.Card card, CardItem modifiedItem, Card.Card relatedCard, Page relatedPage, IList<Operation> operations, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("SetLookupValues: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;

            bool lastOperationReached = false;

            foreach (Operation operation in operations)
            {
                if (lastOperation != null && !lastOperationReached)
                {
                    if (operation == lastOperation)
                    {
                        lastOperationReached = true;
                    }
                    continue;
                }

                Field sourceField = card.Page.GetFieldByName(operation.SourceField.Name);
                CardItem item = card.Items[sourceField.Index];

                LogOperation(operation);
                string value;
                // Without a related card the target is cleared: "" for an offline related page or
                // an IsMinValue modified value, otherwise null.
                if (relatedCard == null)
                {
                    if (relatedPage.IsOffline || modifiedItem.ValueModified.IsMinValue)
                    {
                        Trace.LogInfo("Lookup clean");
                        value = "";
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (operation.FilterType == FilterType.Field)
                {
                    Field destField = relatedPage.GetFieldByName(operation.DestField.Name );
                    value = relatedCard.Items[destField.Index].ValueModified.GetRealNullable();
                }
                else
                {
                    value = GetConstOperationValue(operation, sourceField);
                }

                double? unitPrice = FixUnitPriceByCurrency(value, card, item);
                bool stored = unitPrice != null ? StoreModifiedNumber(item, unitPrice.Value) : StoreModifiedValue(item, value);

                // Only a changed item ends the pass; an unchanged one lets the next operation run
                // in the same call.
                if (stored)
                {
                    currentOperation = operation;
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the next relation field, from lastField on, whose offline relation has a
        /// Subtraction or NegAdjmt operation sourced from the modified field, applies it to the
        /// related card and returns that single pair. Under Subtraction the destination grows with
        /// the quantity, under NegAdjmt it shrinks: with an original quantity of 5 and a first-pass
        /// quantity of 8, a NegAdjmt value of 100 becomes 100 + (5 − 8) = 97. An empty list means
        /// nothing more was stored.
        /// </summary>
        private IList<KeyValuePair<Card.Card, CardItem>> MakePosNegAdjustmentByFieldChange(Card.Card card, CardItem modifiedItem, Field lastField, out Field currentField, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("MakePosNegAdjustmentByFieldChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentField = null;
            currentOperation = null;
            List<KeyValuePair<Card.Card, CardItem>> changedItemList = new List<KeyValuePair<Card.Card, CardItem>>();
                    
            foreach (var field in card.Page.Fields)
            {
                // Resuming restarts at lastField itself, compared by reference, so the inner loop
                // can continue after lastOperation on that same field.
                if (lastField != null && field != lastField)
                {
                    continue;
                }
                lastField = null;
                currentField = field;

                Relation relation = card.GetRelationForField(field, CardItemValueType.Modified, true);
                if (relation == null)
                {
                    currentOperation = null;
                    continue;
                }
                if (!relation.RelatedPage.IsOffline)
                {
                    currentOperation = null;
                    continue;
                }

                bool lastOperationReached = false;
                foreach (var operation in relation.Operations)
                {
                    if (lastOperation != null && !lastOperationReached)
                    {
                        if (operation == lastOperation)
                        {
                            lastOperationReached = true;
                        }
                        continue;
                    }

                    if (operation.Type != OperationType.Subtraction && operation.Type != OperationType.NegAdjmt)
                        continue;

                    if (modifiedItem.Field.Name != operation.SourceField.Name)
                        continue;

                    LogOperation(operation);
                    // The related card comes from the relation field's current value, so the
                    // quantity moves on the card the field points to now.
                    var sourceValue = card.Items[field.Index].ValueModified;
                    Card.Card relatedCard = GetRelatedCard(card, relation, sourceValue);
                    if (relatedCard == null)
                    {
                        continue;
                    }

                    Field destField = relation.RelatedPage.GetFieldByName(operation.DestField.Name);
                    CardItem destItem = relatedCard.Items[destField.Index];

                    // The cast needs the modified field to hold a DecimalFieldValue; any other
                    // type throws InvalidCastException.
                    double? oldQty = ((DecimalFieldValue)modifiedItem.ValueOriginal).RealObject;
                    double? quantity = modifiedItem.GetDouble();

                    // The first pass for a card field and stock field returns the new quantity
                    // itself. Later passes return only the change from the quantity of the pass
                    // before, or null when that quantity is unchanged, and a null skips the
                    // adjustment.
                    string posNegKey = CreateCardItemIdentifier(card, modifiedItem.Field) + ":" + field.Name + ":" + operation.DestField.Name;
                    bool firstPass = !_PosNegAdjustedCards.ContainsKey(posNegKey);
                    double? quantityDiff = HandlePosNegRepetition(posNegKey, quantity);
                    if (quantityDiff == null)
                        continue;

                    // Example for a Subtraction: with an original quantity of 5 and a first pass
                    // that returns 8, the value is 5 − 8 = −3. Subtracting −3 from a stock of 100
                    // gives 103. A later pass that returns a change of 2 gives 0 − 2 = −2 and 105.
                    double? value = SubtractNullableDoubles(firstPass ? oldQty : 0, quantityDiff);
                    double? destValue = destItem.GetDouble();
                    if (operation.Type == OperationType.Subtraction)
                    {
                        destValue = SubtractNullableDoubles(destValue, value);
                    }
                    else
                    {
                        destValue = AddNullableDoubles(destValue, value);
                    }

                    // An unchanged destination moves on to the next operation; a stored change
                    // registers the related card once in the cache and returns so the caller can
                    // cascade on it.
                    if (!StoreModifiedNumber(destItem, destValue)) continue;
                    StoreAdjustedCard(relatedCard, null);

                    currentOperation = operation;
                    currentField = field;
                    changedItemList.Add(new KeyValuePair<Card.Card, CardItem>(relatedCard, destItem));
                    return changedItemList;
                }

                // The next field's operations start from its first one.
                lastOperation = null;
                currentOperation = null;
            }
            return changedItemList;
        }

        /// <summary>
        /// When a lookup field switches from one offline card to another, reverses each Subtraction
        /// or NegAdjmt quantity on the previously related card and applies it to the newly related
        /// one, then returns the items of the first operation that changed anything. With a
        /// quantity of 5 and a Subtraction, the old card's value goes from 100 to 95 and the new
        /// card's from 40 to 45; NegAdjmt moves them the other way.
        /// </summary>
        private IList<KeyValuePair<Card.Card, CardItem>> MakePosNegAdjustmentByRelatedPageChange(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("MakePosNegAdjustmentByRelatedPageChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;
            List<KeyValuePair<Card.Card, CardItem>> changedItemList = new List<KeyValuePair<Card.Card, CardItem>>();

            Relation relation = card.GetRelationForField(modifiedItem.Field, CardItemValueType.Modified, true);
            if (relation == null || relation.IsLookup == false || relation.RelatedPage.IsOffline == false)
            {
                return changedItemList;
            }

            bool lastOperationReached = false;
            foreach (Operation operation in relation.Operations)
            {
                // The type filter runs before the resume check, so lastOperation is searched among
                // these operations only.
                if (operation.Type != OperationType.Subtraction && operation.Type != OperationType.NegAdjmt)
                {
                    continue;
                }

                if (lastOperation != null && !lastOperationReached)
                {
                    if (operation == lastOperation)
                    {
                        lastOperationReached = true;
                    }
                    continue;
                }

                IFieldValue newValue = modifiedItem.ValueModified;
                IFieldValue oldValue = modifiedItem.ValueOriginal;

                Card.Card oldAdjustableCard = null;
                Card.Card newAdjustableCard = null;
                // An empty original or new value means there is no card on that side: a switch
                // from empty to a card only adds, and from a card to empty only removes.
                if (oldValue.HasValue)
                {
                    oldAdjustableCard = GetRelatedCard(card, relation, oldValue);
                }
                if (newValue.HasValue)
                {
                    newAdjustableCard = GetRelatedCard(card, relation, newValue);
                }

                Field field = operation.DestField;
                // The quantity the card had: a change of the quantity itself is moved by
                // MakePosNegAdjustmentByFieldChange. A missing or zero quantity would move no
                // stock, so the operation is skipped.
                var operationSourceValue = ((DecimalFieldValue)card.Items[operation.SourceField.Index].ValueOriginal).RealObject;
                if (!operationSourceValue.HasValue || operationSourceValue == 0)
                {
                    continue;
                }

                if (oldAdjustableCard != null)
                {
                    CardItem item = oldAdjustableCard.Items[field.Index];
                    var destValue = item.GetDouble();

                    if (operation.Type == OperationType.Subtraction)
                    {
                        destValue = SubtractNullableDoubles(destValue, operationSourceValue);
                    }
                    else
                    {
                        destValue = AddNullableDoubles(destValue, operationSourceValue);
                    }

                    if (StoreModifiedNumber(item, destValue))
                    {
                        StoreAdjustedCard(oldAdjustableCard, null);
                        // A card already in the list is not added again, so when both sides
                        // resolve to the same cached instance the list holds one entry for it.
                        if (!changedItemList.Any(kvp => kvp.Key == oldAdjustableCard))
                        {
                            changedItemList.Add(new KeyValuePair<Card.Card, CardItem>(oldAdjustableCard, item) );

                            currentOperation = operation;
                        }
                    }
                }

                if (newAdjustableCard != null)
                {
                    CardItem item = newAdjustableCard.Items[field.Index];
                    var destValue = item.GetDouble();

                    if (operation.Type == OperationType.Subtraction)
                    {
                        destValue = AddNullableDoubles(destValue, operationSourceValue);
                    }
                    else
                    {
                        destValue = SubtractNullableDoubles(destValue, operationSourceValue);
                    }

                    if (StoreModifiedNumber(item, destValue))
                    {
                        StoreAdjustedCard(newAdjustableCard, null);
                        if (!changedItemList.Any(kvp => kvp.Key == newAdjustableCard))
                            changedItemList.Add(new KeyValuePair<Card.Card, CardItem>(newAdjustableCard, item));

                        currentOperation = operation;
                    }
                }

                // The list returns after the first operation that stored anything; the caller
                // resumes after currentOperation.
                if (currentOperation != null)
                    return changedItemList;
            }

            return changedItemList;
        }

        /// <summary>
        /// Undoes the quantities a deleted card moved through its Subtraction and NegAdjmt
        /// operations on related offline cards: a Subtraction takes the quantity off the
        /// destination, a NegAdjmt adds it back. With a quantity of 3 and a destination of 10,
        /// Subtraction leaves 7 and NegAdjmt 13. Unlike the update steps, the relation need not be
        /// a lookup.
        /// </summary>
        private void MakePosNegAdjustmentByDeletion(Card.Card card)
        {
            Trace.LogInfo("MakePosNegAdjustmentByDeletion: called");

            foreach (var field in card.Page.Fields)
            {
                Relation relation = card.GetRelationForField(field, CardItemValueType.Modified, true);
                if (relation == null)
                {
                    continue;
                }
                if (!relation.RelatedPage.IsOffline)
                {
                    continue;
                }

                foreach (var operation in relation.Operations)
                {
                    if (operation.Type != OperationType.Subtraction && operation.Type != OperationType.NegAdjmt)
                    {
                        continue;
                    }

                    Card.Card relatedCard = GetRelatedCard(card, relation, card.Items[field.Index].ValueModified);
                    if (relatedCard == null)
                    {
                        continue;
                    }

                    Page relatedPage = SessionManager.Instance.Configuration.GetPageByName(relation.RelatedPage.Name);
                    Field destField = relatedPage.GetFieldByName(operation.DestField.Name);
                    CardItem destItem = relatedCard.Items[destField.Index];

                    Field sourceField = card.Page.GetFieldByName(operation.SourceField.Name);
                    // The quantity is GetDouble of the source item, not its original value.
                    double? oldQty = card.Items[sourceField.Index].GetDouble();

                    double? value = operation.Type == OperationType.Subtraction ? MultipleNullableDoubles(oldQty, -1) : oldQty;
                    double? destValue = destItem.GetDouble();
                    destValue = AddNullableDoubles(destValue, value);

                    if (StoreModifiedNumber(destItem, destValue))
                    {
                        StoreAdjustedCard(relatedCard, null);
                    }
                }
            }
        }

        /// <summary>
        /// For one key: a first call with 8 records 8 and returns 8; a second call with 8 returns
        /// null; a call with 10 returns 2 and records 10. A change between a number and null
        /// returns null, which callers treat as no adjustment, yet the new quantity is still
        /// recorded.
        /// </summary>
        private double? HandlePosNegRepetition(string posNegKey, double? quantityNew)
        {
            // The first call for a key records the quantity and returns it in full. Later calls
            // store the new quantity too, so each diff is measured against the call before.
            if (!_PosNegAdjustedCards.ContainsKey(posNegKey))
            {
                var item = new PosNegAdjustation() { New = quantityNew };
                item.New = quantityNew;
                _PosNegAdjustedCards[posNegKey] = item;
                return quantityNew;
            }

            PosNegAdjustation posNegAdjustation = _PosNegAdjustedCards[posNegKey];
            if ((!quantityNew.HasValue && !posNegAdjustation.New.HasValue) || (quantityNew.HasValue && posNegAdjustation.New.HasValue && (quantityNew.Value == posNegAdjustation.New.Value)))
            {
                return null;
            }

            double? diff = SubtractNullableDoubles(quantityNew, posNegAdjustation.New);
            posNegAdjustation.New = quantityNew;
            return diff;
        }

        /// <summary>
        /// Returns the first relation field after lastField that a condition on the modified field
        /// clears. A field that is already empty is passed over, so later fields are still checked.
        /// </summary>
        private CardItem ClearRelationByConditionSource(Card.Card card, CardItem modifiedItem, Field lastField, out Field currentField)
        {
            Trace.LogInfo("ClearRelationByConditionSource: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentField = null;

            bool lastFieldReached = false;

            foreach (var field in card.Page.Fields)
            {
                if (lastField != null && !lastFieldReached)
                {
                    // Resume matches lastField by name, unlike the reference match in the
                    // field-change steps, and starts with the field after it.
                    if (field.Name == lastField.Name)
                    {
                        lastFieldReached = true;
                    }
                    continue;
                }
                // Every relation of the field is checked, not only the one its current value
                // selects.
                foreach (Relation relation in field.Relations.Values)
                {
                    foreach (Condition condition in relation.Conditions)
                    {
                        if (condition.SourceField.Name == modifiedItem.Field.Name)
                        {
                            CardItem item = card.GetCardItemByField(field.Name);
                            // An unchanged item leaves the remaining conditions of this relation;
                            // the field's other relations are still checked.
                            if (StoreModifiedValue(item, null))
                            {
                                currentField = field;
                                return item;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds where sourceField gets its looked-up base value and returns that number from the
        /// card it came from: first a Field-filter lookup through an active relation of any page
        /// field, else a page-level Field-filter lookup on this card. If an offline related card's
        /// destination field holds 12, the result is 12, which the multiplication steps then scale.
        /// Returns null when no such lookup exists, its destination field is not a number, the
        /// related page is online, or the relation field is empty.
        /// </summary>
        private double? GetOriginalValue(Card.Card card, Field sourceField)
        {
            Operation currentOperation = null;
            Relation currentRelation = null;
            Field currentRelationField = null;
            foreach (Field thisField in card.Page.Fields)
            {
                Relation thisRelation = card.GetRelationForField(thisField, CardItemValueType.Modified, true);
                if (thisRelation != null)
                {
                    // Only the first matching relation field and operation are used, in page field
                    // order.
                    foreach (Operation thisOperation in thisRelation.GetOperationsByType(OperationType.TransferFieldsLookup))
                    {
                        if (thisOperation.FilterType == FilterType.Field && thisOperation.SourceField.Name == sourceField.Name)
                        {
                            currentRelation = thisRelation;
                            currentOperation = thisOperation;
                            currentRelationField = thisField;
                            break;
                        }
                    }
                    if (currentRelation != null)
                    {
                        break;
                    }
                }
            }
            if (currentRelation == null)
            {
                foreach (Operation thisOperation in card.Page.GetPageOperations(new List<OperationType>() { OperationType.TransferFieldsLookup}))
                {
                    if (thisOperation.FilterType == FilterType.Field && thisOperation.SourceField.Name == sourceField.Name)
                    {
                        currentOperation = thisOperation;
                        break;
                    }
                }
            }

            if (currentOperation == null || currentOperation.DestField.IsNumber == false)
            {
                return null;
            }
            if (currentRelation != null && currentRelation.RelatedPage.IsOffline == false)
            {
                return null;
            }

            Card.Card oldAdjustableCard;
            if (currentRelation == null)
            {
                oldAdjustableCard = card;
            }
            else
            {
                Field field = card.Page.GetFieldByName(currentRelationField.Name);
                oldAdjustableCard = GetRelatedCard(card, currentRelation, card.Items[field.Index].ValueModified);
            }
            if (oldAdjustableCard == null)
            {
                return null;
            }
            IFieldValue originalFieldValue = oldAdjustableCard.Items[currentOperation.DestField.Index].ValueModified;
            var originalValue = ((DecimalFieldValue)originalFieldValue).RealObject;
            return originalValue;
        }

        /// <summary>
        /// For each Multiplication operation of the modified lookup relation after lastOperation,
        /// sets the operation's source field to its base value × this relation's factor × the
        /// factors of every other Multiplication operation on that field. A base of 10, a factor of
        /// 1.2 here and one other factor of 3 store 36; a missing base counts as 0. For an offline
        /// related page the related card must be found, or nothing is done.
        /// </summary>
        private CardItem ApplyMultiplicationByRelationChange(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("ApplyMultiplicationByRelationChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;
            Relation currentRelation = card.GetRelationForField(modifiedItem.Field, CardItemValueType.Modified, true);
            if (currentRelation == null || currentRelation.IsLookup == false)
            {
                return null;
            }

            IList<Operation> multiplicationOperationsList = currentRelation.GetOperationsByType(OperationType.Multiplication);
            if (multiplicationOperationsList.Count == 0)
            {
                return null;
            }

            Card.Card relatedCard = null;
            if (currentRelation.RelatedPage.IsOffline)
            {
                relatedCard = GetRelatedCard(card, currentRelation, card.Items[modifiedItem.Field.Index].ValueModified);
                if (relatedCard == null)
                {
                    return null;
                }
            }

            bool lastOperationReached = false;

            foreach (Operation thisOperation in multiplicationOperationsList)
            {
                if (lastOperation != null && !lastOperationReached)
                {
                    if (thisOperation == lastOperation)
                    {
                        lastOperationReached = true;
                    }
                    continue;
                }

                LogOperation(thisOperation);
                string valuerel = null;
                if (relatedCard != null)
                {
                    valuerel = GetRelatedStringValue(thisOperation, relatedCard);
                }

                Field sourceField = thisOperation.SourceField;
                CardItem cardItem = card.Items[sourceField.Index];

                double? originalValue = GetOriginalValue(card, sourceField);
                if (originalValue == null)
                {
                    originalValue = 0;
                }
                // valueN2 is this relation's factor, read from the related card's DestField or a
                // constant.
                double? valueN2 = DecimalFieldValue.RealValueToDouble(valuerel);

                double? valueV1 = MultipleNullableDoubles(originalValue, valueN2);

                // The current operation is excluded so its own factor is not applied twice; a null
                // collected result leaves the product unscaled.
                double? collectedResult = CollectMultiplicationResult(card, cardItem, thisOperation);
                if (collectedResult != null)
                {
                    valueV1 = MultipleNullableDoubles(valueV1, collectedResult);
                }

                if (StoreModifiedNumber(cardItem, valueV1))
                {
                    currentOperation = thisOperation;
                    return cardItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies only to an item last written with ByOperation, so an item with any other
        /// modification type, including ByOperationComplex from an UploadOperationResult field, is
        /// left alone. It rescales the field's base value by all Multiplication factors: a base of
        /// 10 with factors 2 and 3 stores 60. Because the value is recomputed from the base each
        /// time, the recursive call on the stored item computes 60 again and stores nothing.
        /// </summary>
        private CardItem ApplyMultiplicationByFieldChange(Card.Card card, CardItem modifiedItem)
        {
            Trace.LogInfo("ApplyMultiplicationByFieldChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            if (modifiedItem.ModificationType != CardItemModificationType.ByOperation)
            {
                return null;
            }

            double? originalValue = GetOriginalValue(card, modifiedItem.Field);
            if (originalValue == null)
            {
                originalValue = 0;
            }

            double? collectedResult = CollectMultiplicationResult(card, modifiedItem, null);
            if (collectedResult == null)
            {
                return null;
            }

            double? valueV1 = MultipleNullableDoubles(originalValue, collectedResult);
            if (StoreModifiedNumber(modifiedItem, valueV1))
            {
                return modifiedItem;
            }

            return null;
        }

        /// <summary>
        /// Multiplies the factors of all Multiplication operations, across every field's active
        /// relation, whose source is the modified item's field, skipping currentOperation. Returns
        /// null when there is none, or as soon as one belongs to an online related page, which
        /// drops the factors already collected. An empty factor counts as 1, so factors "2" and ""
        /// give 2.
        /// </summary>
        private double? CollectMultiplicationResult(Card.Card card, CardItem modifiedItem, Operation currentOperation)
        {
            double? result = null;

            foreach (var field in card.Page.Fields)
            {
                Relation relation = card.GetRelationForField(field, CardItemValueType.Modified, true);
                if (relation == null)
                {
                    continue;
                }

                IList<Operation> multiplicationOperationsList = relation.GetOperationsByType(OperationType.Multiplication);
                foreach (Operation thisOperation in multiplicationOperationsList)
                {
                    if (thisOperation.SourceField.Name != modifiedItem.Field.Name)
                    {
                        continue;
                    }
                    if (currentOperation != null && thisOperation == currentOperation)
                    {
                        continue;
                    }

                    LogOperation(thisOperation);

                    string valuerel = null;
                    if (!relation.RelatedPage.IsOffline)
                    {
                        return null;
                    }

                    // A related card that cannot be found leaves the value null instead of
                    // stopping the collection.
                    try
                    {
                        Card.Card relatedCard = GetRelatedCard(card, relation, card.Items[field.Index].ValueModified);
                        valuerel = GetRelatedStringValue(thisOperation, relatedCard);
                    }
                    catch (CardNotFoundException){}

                    double? valueN = new double?(1);
                    if (valuerel != string.Empty)
                    {
                        valueN = DecimalFieldValue.RealValueToDouble(valuerel);
                    }
                    else if (valuerel == null)
                    {
                        valueN = null;
                    }

                    if (result == null)
                    {
                        result = new double?(1);
                    }
                    result = MultipleNullableDoubles(result, valueN);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies only to an item last written with ByOperation. For each Avg, Sum, Min, Max or
        /// Count operation of the field's active relation after lastOperation, stores the aggregate
        /// over the cards matching the relation's predefined filters into this card's item for the
        /// operation's source field. An online related page, or no usable values, clears that item;
        /// the first item changed is returned with its operation.
        /// </summary>
        private CardItem ApplyGroupOperationsByRelationChange(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("ApplyGroupOperationsByRelationChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;
            if (modifiedItem.ModificationType != CardItemModificationType.ByOperation)
            {
                return null;
            }

            Relation currentRelation = card.GetRelationForField(modifiedItem.Field, CardItemValueType.Modified, true);
            if (currentRelation == null)
            {
                return null;
            }

            IList<Operation> groupOperations = currentRelation.GetOperationsByTypes(
                new List<OperationType>
                {
                    OperationType.TransferFieldsAvg,
                    OperationType.TransferFieldsSum,
                    OperationType.TransferFieldsMin,
                    OperationType.TransferFieldsMax,
                    OperationType.TransferFieldsCount
                }
            );
            if (groupOperations.Count == 0)
            {
                return null;
            }

            bool lastOperationReached = false;

            foreach (Operation thisOperation in groupOperations)
            {
                if (lastOperation != null && !lastOperationReached)
                {
                    if (thisOperation == lastOperation)
                    {
                        lastOperationReached = true;
                    }
                    continue;
                }

                bool stored = false;

                Field sourceField = thisOperation.SourceField;
                CardItem item = card.Items[sourceField.Index];
                if (!currentRelation.RelatedPage.IsOffline)
                {
                    stored = StoreModifiedValue(item, null);
                }
                else
                {
                    double? value = CalculateGroupValue(card, currentRelation, thisOperation);
                    if (value == null)
                    {
                        stored = StoreModifiedValue(item, null);
                    }
                    else
                    {
                        stored = StoreModifiedNumber(item, value);
                    }
                }

                if (!stored)
                {
                    continue;
                }

                currentOperation = thisOperation;
                return item;
            }

            return null;
        }

        /// <summary>
        /// Recomputes group values for every relation field whose relation has a filter sourced
        /// from the modified field. Fields resume from lastField by reference and operations after
        /// lastOperation, as in MakePosNegAdjustmentByFieldChange, and the first item changed is
        /// returned.
        /// </summary>
        private CardItem ApplyGroupOperationsByFilterFieldChange(Card.Card card, CardItem modifiedItem, Field lastField, out Field currentField, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("ApplyGroupOperationsByFilterFieldChange: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;
            currentField = null;

            foreach (var field in card.Page.Fields)
            {
                if (lastField != null && field != lastField)
                {
                    continue;
                }
                lastField = null;
                currentField = field;

                Relation relation = card.GetRelationForField(field, CardItemValueType.Modified, true);
                if (relation == null)
                {
                    currentOperation = null;
                    continue;
                }

                bool relationByCurrentField = false;

                foreach (var filter in relation.Filters)
                {
                    if (filter.SourceField != null && filter.SourceField.Name == modifiedItem.Field.Name)
                    {
                        relationByCurrentField = true;
                        break;
                    }
                }

                if (!relationByCurrentField)
                {
                    currentOperation = null;
                    continue;
                }

                bool lastOperationReached = false;
                foreach (Operation thisOperation in relation.GetOperationsByTypes(
                    new List<OperationType>
                         {
                             OperationType.TransferFieldsAvg,
                             OperationType.TransferFieldsSum,
                             OperationType.TransferFieldsMin,
                             OperationType.TransferFieldsMax,
                             OperationType.TransferFieldsCount
                         }
                ))
                {
                    if (lastOperation != null && !lastOperationReached)
                    {
                        if (thisOperation == lastOperation)
                        {
                            lastOperationReached = true;
                        }
                        continue;
                    }
                    // Once past lastOperation the resume state is dropped, so later fields start
                    // from their first operation.
                    lastOperation = null;
                    currentOperation = null;

                    LogOperation(thisOperation);

                    bool stored = false;

                    // The aggregate goes into the relation field's own item, not into the
                    // operation's source field as in the relation-change step.
                    CardItem item = card.Items[field.Index];

                    if (!relation.RelatedPage.IsOffline)
                    {
                        stored = StoreModifiedValue(item, null);
                    }
                    else
                    {
                        double? value = CalculateGroupValue(card, relation, thisOperation);
                        if (value == null)
                        {
                            stored = StoreModifiedValue(item, null);
                        }
                        else
                        {
                            stored = StoreModifiedNumber(item, value);
                        }
                    }

                    if (!stored)
                    {
                        continue;
                    }

                    currentOperation = thisOperation;
                    return item;
                }
                lastOperation = null;
                currentOperation = null;
            }

            return null;
        }

        /// <summary>
        /// Handles page-level group operations whose destination is the modified field: for each,
        /// gathers every page operation of the same type that shares its source field, reads their
        /// values from this card, and stores the aggregate into that source field. Sum operations
        /// reading 3, empty and 4 give 7, and Avg gives 3.5, since empty and unparsable values are
        /// left out of both the total and the count.
        /// </summary>
        private CardItem ApplyGroupOperationsLocal(Card.Card card, CardItem modifiedItem, Operation lastOperation, out Operation currentOperation)
        {
            Trace.LogInfo("ApplyGroupOperationsLocal: called {0} = {1}", modifiedItem.Field.Name, modifiedItem.ValueModified.GetRealNullable() ?? "null");
            currentOperation = null;

            IList<Operation> operations = card.Page.GetPageOperationsForDestinationField(
                modifiedItem.Field,
                new List<OperationType>
                    {
                        OperationType.TransferFieldsAvg,
                        OperationType.TransferFieldsSum,
                        OperationType.TransferFieldsMin,
                        OperationType.TransferFieldsMax,
                        OperationType.TransferFieldsCount
                    });
            if (operations.Count == 0)
            {
                return null;
            }

            bool lastOperationReached = false;

            foreach (Operation thisOperation in operations)
            {
                if (lastOperation != null && !lastOperationReached)
                {
                    if (thisOperation == lastOperation)
                    {
                        lastOperationReached = true;
                    }
                    continue;
                }

                var values = new List<double?>();
                IList<Operation> groupOperations = card.Page.GetPageOperationsForSourceField(thisOperation.SourceField, thisOperation.Type);
                foreach (Operation groupOperation in groupOperations)
                {
                    LogOperation(groupOperation);
                    string value = GetRelatedStringValue(groupOperation, card);
                    if (value == string.Empty)
                    {
                        continue;
                    }

                    if (DecimalFieldValue.RealValueToDouble(value) == null)
                    {
                        continue;
                    }

                    values.Add(DecimalFieldValue.RealValueToDouble(value));

                }

                // No usable value leaves the field unchanged instead of clearing it.
                if (values.Count < 1)
                {
                    continue;
                }

                var result = CalculateGroupValue(values, thisOperation.Type);
                Field sourceField = card.Page.GetFieldByName(thisOperation.SourceField.Name);
                CardItem item = card.Items[sourceField.Index];
                if (!StoreModifiedNumber(item, result))
                {
                    continue;
                }

                currentOperation = thisOperation;
                return item;
            }

            return null;
        }

        /// <summary>
        /// Aggregates the operation's value over every card matching the relation's predefined
        /// filters, using cached instances where present; empty and unparsable values are left out.
        /// </summary>
        private double? CalculateGroupValue(Card.Card card, Relation relation, Operation operation)
        {
            var relatedCards = GetRelatedCards(card, relation);
            var values = new List<double?>();
            foreach (var relatedCard in relatedCards)
            {
                var value = GetRelatedStringValue(operation, relatedCard);
                if (value == string.Empty)
                {
                    continue;
                }

                double? valueD = DecimalFieldValue.RealValueToDouble(value);
                if (valueD == null)
                {
                    continue;
                }
                values.Add(valueD);
            }

            return CalculateGroupValue(values, operation.Type);
        }

        /// <summary>
        /// For the values 4, 10 and 7: Sum 21, Avg 21 / 3 = 7, Min 4, Max 10, Count 3. An empty
        /// list gives null for every type. A null value makes every type but Count return null;
        /// Count counts it as 1.
        /// </summary>
        private static double? CalculateGroupValue(List<double?> values, OperationType operationType)
        {
            Trace.LogInfo("CalculateGroupValue: Operation Type = {0}", operationType.ToString());
            double? result = null;
            foreach (var value in values)
            {
                if (value == null && operationType != OperationType.TransferFieldsCount)
                {
                    return null;
                }

                if (result == null)
                {
                    if (operationType == OperationType.TransferFieldsCount)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = value;
                    }
                }
                else if (operationType == OperationType.TransferFieldsSum || operationType == OperationType.TransferFieldsAvg)
                {
                    result = AddNullableDoubles(result, value);
                }
                else if (operationType == OperationType.TransferFieldsCount)
                {
                    result = AddNullableDoubles(result, 1);
                }
                else if (operationType == OperationType.TransferFieldsMin)
                {
                    if (value < result)
                    {
                        result = value;
                    }
                }
                else if (operationType == OperationType.TransferFieldsMax)
                {
                    if (value > result)
                    {
                        result = value;
                    }
                }
            }
            if (operationType == OperationType.TransferFieldsAvg && values.Count > 0)
            {
                result = DivideNullableDoubles(result, values.Count);
            }
            return result;
        }

        /// <summary>
        /// Loads the card on the relation's page whose code field equals relatedValue, narrowed by
        /// the relation's predefined filters, and returns null for an empty value. When that card
        /// is already in the cache the cached instance is returned, so adjustments made earlier in
        /// the same call build on each other and end up in the instance the caller receives.
        /// </summary>
        private Card.Card GetRelatedCard(Card.Card card, Relation relation, IFieldValue relatedValue)
        {
            if (!relatedValue.HasValue)
            {
                return null;
            }

            Page relatedPage = SessionManager.Instance.Configuration.GetPageByName(relation.RelatedPage.Name);
            Field PgCodeField = relatedPage.GetFieldByName(relation.RelatedPgCodeField.Name);

            var filterCriteria = new List<FilterCriteria>();
            filterCriteria.Add(new FilterCriteria(PgCodeField, relatedValue));
            filterCriteria.AddRange(FilterHelper.GetCardPredefinedFilters(card, relation));

            var loadParam = new CardDownloadParam(relatedPage)
            {
                ListPage = relatedPage,
                Filters = filterCriteria
            };

            var cardDownloader = new CardDownloader();
            Card.Card loadedCard = cardDownloader.LoadOrDownload(loadParam).Current.Card;
            var storedCard = GetAdjustedCard(new UnifiedCardId(loadedCard));
            if (storedCard != null)
            {
                return storedCard;
            }

            return loadedCard;
        }

        /// <summary>
        /// Same cache substitution as GetRelatedCard, applied to every card matching the relation's
        /// predefined filters.
        /// </summary>
        private IList<Card.Card> GetRelatedCards(Card.Card card, Relation relation)
        {
            IList<Card.Card> relatedCards = new CardDownloader().LoadCards(relation.RelatedPage, FilterHelper.GetCardPredefinedFilters(card, relation));
            var localizedCards = new List<Card.Card>();
            foreach (var relatedCard in relatedCards)
            {
                var localCard = GetAdjustedCard(new UnifiedCardId(relatedCard));
                if (localCard != null)
                {
                    localizedCards.Add(localCard);
                }
                else
                {
                    localizedCards.Add(relatedCard);
                }
            }
            return localizedCards;
        }

        /// <summary>
        /// Null is passed on as a null text; a number is written in the real-value text form from
        /// DoubleToRealValue.
        /// </summary>
        private static bool StoreModifiedNumber(CardItem cardItem, double? value)
        {
            return StoreModifiedValue(cardItem, (value == null)
                ? null
                : DecimalFieldValue.DoubleToRealValue(value) );
        }

        /// <summary>
        /// Returns false and leaves the modification type alone when SetTextReal returns false; the
        /// cascade loops rely on that to stop. A stored value marks the item ByOperationComplex for
        /// UploadOperationResult fields and ByOperation otherwise, and only ByOperation items pass
        /// the checks in ApplyMultiplicationByFieldChange and ApplyGroupOperationsByRelationChange.
        /// </summary>
        private static bool StoreModifiedValue(CardItem cardItem, string value)
        {
            if (!cardItem.SetTextReal(value))
                return false;

            cardItem.ModificationType = cardItem.Field.UploadOperationResult
                ? CardItemModificationType.ByOperationComplex
                : CardItemModificationType.ByOperation;

            Trace.LogInfo("Item modified: {0} = {1}", cardItem.Field.Name, cardItem.ValueModified.GetRealNullable() ?? "null");

            return true;
        }

        private static void LogOperation(Operation operation)
        {
            Trace.LogInfo("operation");
            Trace.LogInfo("  DestFieldName = {0}", operation.DestField == null ? string.Empty : operation.DestField.Name);
            Trace.LogInfo("  SourceFieldName = {0}", operation.SourceField.Name);
            Trace.LogInfo("  FilterType = {0}", operation.Type.ToString() );
        }

        /// <summary>
        /// Returns the unit price divided by the exchange rate of the card's currency, or null when
        /// no conversion applies: the item is not a unit price, the value is empty, the page has no
        /// currency code field, the first one is empty, or its rate is missing or not positive. A
        /// value of 120 with a rate of 1.5 gives 80. Only the first currency code field on the page
        /// is consulted.
        /// </summary>
        private static double? FixUnitPriceByCurrency(string value, Card.Card card, CardItem cardItem )
        {
            if (!cardItem.Field.IsUnitPrice ||
               string.IsNullOrEmpty(value))
            {
                return null;
            }
            foreach (var field in card.Page.Fields)
            {
                if ( !field.IsCurrencyCode )
                {
                    continue;
                }

                string currencyCode = card.Items[field.Index].ValueModified.GetRealNullable();
                if (!string.IsNullOrEmpty(currencyCode))
                {
                    double? exchangeRate = SessionManager.Instance.DatabaseManager.GetExchangeRate(currencyCode);
                    if (exchangeRate == null || exchangeRate <= 0)
                    {
                        return null;
                    }

                    return DivideNullableDoubles(DecimalFieldValue.RealValueToDouble(value), exchangeRate.Value);
                }
                return null;
            }
            
            return null;
        }

        /// <summary>
        /// For a Field-filter operation returns the related card's DestField value, or null when
        /// there is no card; otherwise the operation's constant, formatted for DestField.
        /// </summary>
        private string GetRelatedStringValue(Operation operation, Card.Card relatedCard)
        {
            if (operation.FilterType == FilterType.Field)
            {
                if (relatedCard == null)
                {
                    return null;
                }

                return relatedCard.Items[operation.DestField.Index].ValueModified.GetRealNullable();

            }
            return GetConstOperationValue(operation, operation.DestField);
        }

        /// <summary>
        /// Joins page name, offline id and field name with colons, so offline id 42 gives
        /// "&lt;page&gt;:42:&lt;field&gt;"; a card without an offline id uses int.MinValue in its
        /// place, so all such cards on one page share that key part.
        /// </summary>
        private static string CreateCardItemIdentifier(Card.Card card, Field field)
        {
            return string.Format(
                "{0}:{1}:{2}",
                card.Page.Name,
                card.OfflineCardId == null ? int.MinValue : card.OfflineCardId.Value,
                field.Name);
        }

        /// <summary>
        /// Returns the cached instance for the id, or null when the current call has not registered
        /// that card.
        /// </summary>
        private Card.Card GetAdjustedCard(UnifiedCardId fullCardId)
        {
            if (!_AdjustedCards.Contains(fullCardId))
                return null;

            return _AdjustedCards.Get(fullCardId).Card;
        }

        /// <summary>
        /// Registers a related card as an Update unless its id is already cached, so the first
        /// instance registered for an id is kept and the card passed to a public method keeps its
        /// Creation or Deletion type.
        /// </summary>
        private void StoreAdjustedCard(Card.Card card, ChangeLogHierarchyItem parentHierarchy)
        {
            UnifiedCardId fullCardId = new UnifiedCardId(card);
            if (GetAdjustedCard(fullCardId) != null)
                return;

            _AdjustedCards.Add(card, parentHierarchy, CardModificationType.Update);
        }

        /// <summary>
        /// The arithmetic helpers return null when either operand is null, so a missing value
        /// anywhere in a calculation empties its result; division by zero follows double rules and
        /// gives infinity or NaN.
        /// </summary>
        private static double? AddNullableDoubles(double? d1, double? d2)
        {
            if (!d1.HasValue || !d2.HasValue)
                return null;

            return d1.Value + d2.Value;
        }

        private static double? SubtractNullableDoubles(double? d1, double? d2)
        {
            if (!d1.HasValue || !d2.HasValue)
                return null;

            return d1.Value - d2.Value;
        }

        private static double? MultipleNullableDoubles(double? d1, double? d2)
        {
            if (!d1.HasValue || !d2.HasValue)
                return null;

            return d1.Value * d2.Value;
        }

        private static double? DivideNullableDoubles(double? d1, double? d2)
        {
            if (!d1.HasValue || !d2.HasValue)
                return null;

            return d1.Value / d2.Value;
        }

        /// <summary>
        /// Runs a function field's operations on the card: its Modification operations fill
        /// parameter fields first, then its lookup operations are applied until none changes
        /// anything, without the cascade UpdateCardItem would run. Returns the fields these
        /// operations write, as listed by CollectFunctionParamFields.
        /// </summary>
        public IList<Field> RunFieldOperations(Card.Card card, Field functionField)
        {
            IList<Operation> operations3G = functionField.GetFieldOperations(OperationType.Modification);
            SetModifications(card, operations3G);

            Operation lastOperation = null;
            CardItem functionCardItem = card.GetCardItemByField(functionField.Name);

            IList<Operation> functionOperations = functionField.GetFieldOperations(OperationType.TransferFieldsLookup);
            // The loop body is empty: each call stores one value and the next resumes after its
            // operation.
            while (SetLookupValues(card, functionCardItem, card, card.Page, functionOperations, lastOperation, out lastOperation) != null)
            {
            }

            return CollectFunctionParamFields(card.Page, functionField);
        }

        /// <summary>
        /// Lists the source field of each lookup and Modification operation of the function field,
        /// resolved by name on the page; a field used by several operations appears once per
        /// operation.
        /// </summary>
        public static IList<Field> CollectFunctionParamFields(Page page, Field functionField)
        {
            IList<Field> fields = new List<Field>();
            foreach (Operation operation in functionField.GetFieldOperations(new List<OperationType>() { OperationType.TransferFieldsLookup, OperationType.Modification }))
            {
                fields.Add(page.GetFieldByName(operation.SourceField.Name) );
            }
            return fields;
        }

        /// <summary>
        /// Writes each operation's value into the item for its source field, taken from the same
        /// card's DestField item or a constant, and marks it ByFunction even when SetTextReal
        /// returns false.
        /// </summary>
        private void SetModifications(Card.Card card, IList<Operation> operations)
        {
            foreach (Operation operation in operations)
            {
                CardItem sourceItem = card.GetCardItemByField(operation.SourceField.Name);
                if (operation.FilterType == FilterType.Field )
                {
                    CardItem destItem = card.GetCardItemByField(operation.DestField.Name);
                    sourceItem.SetTextReal(destItem.ValueModified.GetRealNullable());
                }
                else
                {
                    sourceItem.SetTextReal(GetConstOperationValue(operation, sourceItem.Field));
                }
                sourceItem.ModificationType = CardItemModificationType.ByFunction;
            }
        }

        /// <summary>
        /// Operations that need the current time get a date value for the field built from the
        /// executor's fixed timestamp; others return their constant, with a null constant read as
        /// an empty string.
        /// </summary>
        private string GetConstOperationValue(Operation op, Field field)
        {
            if (op.IsCurrentTimeSetNeeded())
            {
                return FieldValueFactory.CreateWithDate(field, _CurrentTime).GetRealNullable();
            }
            return op.Value ?? string.Empty;
        }
    }
}
