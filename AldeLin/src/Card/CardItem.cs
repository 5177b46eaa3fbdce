using System;
using System.Text;
using System.Collections.Generic;

using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Card.FieldValues;
using AldeLin.Utils;
using AldeLin.Utils.ValueFormatter;

namespace AldeLin.Card
{
    /// <summary>
	/// Zawiera wartoœæ pola z pozycji i opcjonalne filtry i okreœla jego typ. Zawiera dwie wartoœci: pierwotn¹ i zmodyfikowan¹.
	/// </summary>
	public class CardItem : FilterCriteriaBase
	{
        /// <summary>
        /// Baseline value as loaded; IsModified compares ValueModified against it, so it must only
        /// change through restore or FinishUpdate.
        /// </summary>
        public IFieldValue ValueOriginal { get; private set; }
        public IFieldValue ValueModified { get; private set; }
        public Field Field { get; private set; }
        public Relation Relation { get; set; }
        public Relation RelationOriginal { get; set; }
        public bool IsUpdateInProgress { get; set; }
        public CardItemModificationType ModificationType { get; set; }

        /// <summary>
        /// Cache of display text keyed by the real (stored) value of a lookup, so a code shown on
        /// the card can be rendered as its related description without another lookup.
        /// </summary>
        private Dictionary<String, String> _RelatedVisibleValue = new Dictionary<string, string>();

        /// <summary>
        /// Inicjalizuje instancjê
        /// </summary>
        /// <param name="value">Wartoœæ pola</param>
        /// <param name="field">Definicja pola</param>
        public CardItem(IFieldValue value, Field field)
            : base(FilterSearchType.Equal)
        {
            this.ValueOriginal = value;
            // The modified value starts as a separate clone so edits never touch the original;
            // IsModified starts out false.
            this.ValueModified = value.Clone();
            this.Field = field;
            this.ModificationType = CardItemModificationType.Manually;
        }

        /// <summary>
        /// Inicjalizuje now¹ instancjê na podstawie podanej
        /// </summary>
        /// <param name="cardItem">Obiekt, na którego podstawie zostanie zainicjalizowana instancja</param>
        public CardItem(CardItem cardItem)
            : base(cardItem.SearchType)
        {
            // Both values are cloned so the copy can be edited independently, while Field and the
            // relations are shared by reference.
            this.ValueOriginal = cardItem.ValueOriginal.Clone();
            this.ValueModified = cardItem.ValueModified.Clone();
            this.Field = cardItem.Field;
            this.IsUpdateInProgress = cardItem.IsUpdateInProgress;
            this.ModificationType = cardItem.ModificationType;

            // The visible-value cache is copied entry by entry, so later additions on either item
            // do not appear in the other.
            foreach (var itm in cardItem._RelatedVisibleValue)
            {
                _RelatedVisibleValue.Add(itm.Key, itm.Value);
            }

            this.Relation = cardItem.Relation;
            this.RelationOriginal = cardItem.RelationOriginal;
        }

        /// <summary>
		/// Przywraca obie wartoœci: pierwotn¹ i zmodyfikowan¹ do wartoœci przekazanych w argumentach
		/// </summary>
		/// <param name="valueRealOriginal">Wartoœæ pierwotna</param>
		/// <param name="valueRealModified">Wartoœæ zmodyfikowana</param>
        /// <param name="isFilter">Okreœla czy wartoœæ ma zostaæ przypisana dla filtra</param>
		public void SetRestoredValues(string valueRealOriginal, string valueRealModified, bool isFilter)
        {
            // Values are assigned in place through SetReal, so the existing field value objects,
            // and anything holding them, are kept.
            this.ValueOriginal.SetReal(valueRealOriginal, isFilter);
            this.ValueModified.SetReal(valueRealModified, isFilter);
		}

        /// <summary>
        /// Przywraca obie wartoœci: pierwotn¹ i zmodyfikowan¹ do wartoœci przekazanych w argumentach
        /// </summary>
        /// <param name="valueRealOriginal">Wartoœæ pierwotna</param>
        /// <param name="valueRealModified">Wartoœæ zmodyfikowana</param>
        public void SetRestoredValues(IFieldValue valueRealOriginal, IFieldValue valueRealModified)
        {
            // Unlike the string overload, this replaces both value objects with clones, so later
            // changes to the arguments do not leak in.
            this.ValueOriginal = valueRealOriginal.Clone();
            this.ValueModified = valueRealModified.Clone();
        }

        /// <summary>
        /// Przywraca wartoœæ zmodyfikowan¹ do wartoœci przekazanej w argumencie, wartoœci pierwotnej nie zmienia
        /// </summary>
        /// <param name="valueRealModified">Wartoœæ zmodyfikowana</param>
        public void SetRestoredModifiedValue(IFieldValue valueRealModified)
        {
            this.ValueModified = valueRealModified.Clone();
        }

        /// <summary>
        /// Przywraca wartoœæ zmodyfikowan¹ do wartoœci przekazanej w argumencie, wartoœci pierwotnej nie zmienia
        /// </summary>
        /// <param name="valueRealModified">Wartoœæ zmodyfikowana</param>
        /// <param name="isFilter">Okreœla czy wartoœæ ma zostaæ przypisana dla filtra</param>
        public void SetRestoredModifiedValue(string valueRealModified, bool isFilter)
        {
            this.ValueModified.SetReal(valueRealModified, isFilter);
        }

        /// <summary>
        /// Zwraca kopiê obiektu
        /// </summary>
        /// <returns>Kopia obiektu</returns>
        public CardItem Clone()
        {
            return new CardItem(this);
        }

        /// <summary>
        /// Tworzy reprezentacjê wartoœci mo¿liw¹ dla u¿ytkoników
        /// </summary>
        /// <returns>Reprezentacja wartoœci pola odpowiednia dla u¿ytkowników</returns>
        public string GetVisibleValue()
        {
            return this.GetVisibleValue(this.ValueModified, true, this.Field.IsFilter);
        }

        /// <summary>
        /// Zwraca reprezentacjê wartoœci modyfikowanej dla u¿ytkoników
        /// </summary>
        /// <param name="withoutNewLines">Okreœla czy znaki nowej linii maj¹ byæ usuniête</param>
        /// <returns>Reprezentacja wartoœci pola odpowiednia dla u¿ytkowników</returns>
        public string GetVisibleValue(bool withoutNewLines)
        {
            return this.GetVisibleValue(ValueModified, withoutNewLines);
        }

        public string GetVisibleValue(bool withoutNewLines, bool showEmptyIsNull)
        {
            return this.GetVisibleValue(ValueModified, withoutNewLines, showEmptyIsNull);
        }

        /// <summary>
        /// Zwraca reprezentacjê wartoœci pierwotnej dla u¿ytkoników
        /// </summary>
        /// <returns>Reprezentacja wartoœci pola odpowiednia dla u¿ytkowników</returns>
        public string GetOriginalVisibleValue()
        {
            return this.GetOriginalVisibleValue(true);
        }

        /// <summary>
        /// Zwraca reprezentacjê wartoœci pierwotnej dla u¿ytkoników
        /// </summary>
        /// <param name="withoutNewLines">Okreœla czy znaki nowej linii maj¹ byæ usuniête</param>
        /// <returns>Reprezentacja wartoœci pola odpowiednia dla u¿ytkowników</returns>
        public string GetOriginalVisibleValue(bool withoutNewLines)
		{
			return this.GetVisibleValue(this.ValueOriginal, withoutNewLines);
		}

        /// <summary>
        /// Zwraca reprezentacjê wartoœci przekazanej w argumencie dla u¿ytkoników
        /// </summary>
        /// <param name="value">Wartoœæ pola dla której ma byæ wygenerowana reprezentacja</param>
        /// <param name="withoutNewLines">Okreœla czy znaki nowej linii maj¹ byæ usuniête</param>
        /// <returns>Reprezentacja wartoœci pola odpowiednia dla u¿ytkowników</returns>
        public string GetVisibleValue(IFieldValue value, bool withoutNewLines)
        {
            return this.GetVisibleValue(value, withoutNewLines, Field.IsFilter);
        }

        public string GetVisibleValue(IFieldValue value, bool withoutNewLines, bool showEmptyIsNull)
        {
            var hasVisible = false;
            IFieldValue visibleValue = null;

            // Only lookups whose visible text differs from the stored value use the cache; a
            // cached entry wins over formatting and returns early.
            if (value.HasValue && IsLookupWithDifferentVisible)
            {
                var realValue = value.GetReal();
                if (this._RelatedVisibleValue.ContainsKey(realValue))
                {
                    return withoutNewLines ?
                             this._RelatedVisibleValue[realValue].RemoveNewLine() :
                             this._RelatedVisibleValue[realValue];
                }

                // Marks that the formatted lookup text must be cached below, so the next call for
                // the same real value hits the cache.
                hasVisible = true;
                visibleValue = VisibleValueFormatter.GetLookupValue(value, this.Relation, null);
            }

            // Falls back to the raw value when there is no lookup text; the raw value is never
            // written to the cache.
            if (visibleValue == null)
                visibleValue = value;

            if (hasVisible)
                this.StoreRelatedVisibleValue(value, visibleValue);

            return visibleValue.GetVisible(withoutNewLines, showEmptyIsNull);
        }

        public string GetTextEdit()
        {
            return this.ValueModified.GetEditable();
        }

        public DateTime? GetDate()
		{
			return GetDate(CardItemValueType.Modified);
		}
        public DateTime? GetDate(CardItemValueType valueType)
		{
			// The cast throws InvalidCastException if the field is not a date field; the same
			// holds for the other typed getters and setters below.
			return ((DateFieldValue)GetValue(valueType)).CalculatedValue;
		}

		public DateTime? GetTime()
		{
			return GetTime(CardItemValueType.Modified);
		}
        public DateTime? GetTime(CardItemValueType valueType)
		{
			return ((TimeFieldValue)GetValue(valueType)).CalculatedDateTimeValue;
		}

        public DateTime? GetDateTime()
        {
            return ((DateTimeFieldValue)GetValue(CardItemValueType.Modified)).CalculatedValue;
        }

        public bool GetBool()
        {
            return ((BooleanFieldValue)GetValue(CardItemValueType.Modified)).RealObject.GetValueOrDefault();
        }

        public Double? GetDouble()
        {
            return ((DecimalFieldValue)this.ValueModified).RealObject;
        }

        public Boolean SetDate(DateTime? newValue)
        {
            DateTime? nullableDate = newValue;
            var oldValue = this.GetDate(CardItemValueType.Modified);
            // Returns false when nothing changes, so callers can skip change handling; null equals
            // null here.
            if (nullableDate == oldValue)
                return false;

            ((DateFieldValue)this.ValueModified).RealObject = new DateOrTimeRealObjectInfo<DateTime?>(newValue);

            return true;
        }

        
        public Boolean SetDateTime(DateTime? newValue)
        {
            DateTime? nullableDate = newValue;
            var oldValue = this.GetDateTime();
            if (nullableDate == oldValue)
                return false;

            ((DateTimeFieldValue)this.ValueModified).RealObject = new DateOrTimeRealObjectInfo<DateTime?>(newValue);

            return true;
        }

        /// <summary>
        /// Ustawia wartoœæ modyfikowan¹ u¿ywanego typu na wartoœæ minimaln¹
        /// </summary>
        public void SetToMinValue()
        {
            this.ValueModified.SetToMinValue();
        }

        public Boolean SetTime(DateTime? newValue)
        {
            DateTime? nullableTime = newValue;
            var oldValue = this.GetTime(CardItemValueType.Modified);
            if (nullableTime == oldValue)
                return false;

            ((TimeFieldValue)this.ValueModified).SetTimeValue(newValue);

            return true;
        }

        public Boolean SetBool(Boolean newValue)
        {
            if (this.ValueModified.HasValue)
            {
                var oldValue = ((BooleanFieldValue)this.ValueModified).RealObject;
                // A stored false and a missing value both give false from GetValueOrDefault, so
                // HasValue is also checked: setting false on an empty value still counts as a
                // change.
                if (oldValue.GetValueOrDefault() == newValue && oldValue.HasValue)
                    return false;
            }
            
            ((BooleanFieldValue)this.ValueModified).RealObject = newValue;

            return true;
        }

        /// <summary>
        /// Okreœla czy pole jest polem w³asnoœci dynamicznej
        /// </summary>
        public Boolean IsFlowField
        {
            get { return Field.IsFlowField(Relation); }
        }

        /// <summary>
        /// Okreœla czy pole na karcie jest polem w³asnoœci dynamicznej
        /// </summary>
        public Boolean IsFlowFieldCard
        {
            get { return Field.IsFlowFieldCard(Relation); }
        }

        /// <summary>
        /// Okreœla czy pole na licie jest polem w³asnoœci dynamicznej
        /// </summary>
        public Boolean IsFlowFieldList
        {
            get { return Field.IsFlowFieldList(Relation); }
        }

        /// <summary>
        /// Okreœla czy pole jest pole z wyszukiwaniem
        /// </summary>
        public Boolean IsLookup
        {
            get { return Field.IsLookup(Relation); }
        }
        
        /// <summary>
        /// Okreœla czy pole jest pole z wyszukiwaniem i nie jest filtrem
        /// </summary>
        public Boolean IsForLookupEditing
        {
            get { return this.IsLookup && !this.Field.IsFilter; }
        }

        internal Boolean IsLookupWithDifferentVisible
        {
            get { return Field.IsLookupWithDifferentVisible(Relation); }
        }

        /// <summary>
        /// Okreœla czy pole na karcie jest pole z wyszukiwaniem
        /// </summary>
        public Boolean IsLookupCard
        {
            get { return Field.IsLookupCard(Relation); }
        }

        internal bool IsFlowFieldReport
        {
            get { return this.Field.IsFlowFieldReport(Relation); }
        }

        /// <summary>
        /// Okreœla czy pole dopuszcza zeskanowywanie
        /// </summary>
        /// <returns>Wartoœæ okreœlaj¹ca czy pole dopuszcza zeskanowywanie</returns>
        public bool IsBarcodeable()
        {
            // Scannable when the field itself is a barcode field, or when its relation leads,
            // directly or through code-field relations, to a page with a barcode filter field.
            return this.Field.MobileType == MobileType.Barcode ||
                  (this.Relation != null && 
                   (this.Relation.RelatedPage.HasBarcodeFieldForFilter() || 
                   IsBarcodeableByCodeFieldRelations(this.Relation)));
        }

        /// <summary>
        /// Follows the chain of code-field relations recursively; a cycle among relations would
        /// recurse without end.
        /// </summary>
        private static Boolean IsBarcodeableByCodeFieldRelations(Relation relation)
        {
            if (relation.RelatedPgCodeField != null)
            {
                foreach (var nextRel in relation.RelatedPgCodeField.Relations.Values)
                {
                    if (nextRel.RelatedPage != null && nextRel.RelatedPage.HasBarcodeFieldForFilter())
                        return true;
                    else if (IsBarcodeableByCodeFieldRelations(nextRel))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Okreœla czy pole jest zeskanowywaæ i edytowaæ
        /// </summary>
        /// <param name="isWorkFlowInProgress">Okreœla czy jest w trakcie realizacji zdefiniowanego zadania, koniecznoœci skanowania etc.</param>
        /// <returns>Wartoœæ okreœlaj¹ca czy pole jest zeskanowywaæ i edytowaæ</returns>
        public bool IsBarcodeableAndEditable(bool isWorkFlowInProgress, bool isReadOnlyByWorkflow, bool isReadOnlyByFieldControl)
        {
            if (this.IsBarcodeable() == false)
                return false;

            // Fields with the increase option accept scans even when not editable, and are blocked
            // only by workflow read-only while a workflow runs.
            if (Field.IsFieldToIncreaseEnabled)
                return !(isWorkFlowInProgress && isReadOnlyByWorkflow);

            if (this.Field.IsEditable)
                return !isReadOnlyByWorkflow && !isReadOnlyByFieldControl;

            // Non-editable fields can still take scans during a workflow if marked for
            // scanning-only or manual validation.
            if (isWorkFlowInProgress)
            {
                if (this.Field.IsWorkflowScanningOnly || this.Field.IsWorkflowManualToValidate)
                    return !isReadOnlyByWorkflow && !isReadOnlyByFieldControl;
            }

            return false;
        }

        public void SetRelation(Relation rel, Relation relOri, IFieldValue relatedValue)
        {
            this.Relation = rel;
            this.RelationOriginal = relOri;

            // Caches the display text of the related record under the current modified real value;
            // a null related value stores nothing.
            this.StoreRelatedVisibleValue(this.ValueModified, relatedValue);
        }

        public Boolean IsModified
        {
            get { return !this.ValueModified.Equals(this.ValueOriginal); }
        }

        public Boolean SetTextReal(String newValue)
        {
            return this.SetTextReal(newValue, false);
        }

        public Boolean SetTextReal(String newValue, Boolean isFilter)
        {
            // A null new value on an already null modified value is treated as no change.
            if (newValue == null && this.ValueModified.IsNull)
                return false;

            if (newValue == this.ValueModified.GetRealNullable())
                return false;

            this.ValueModified.SetReal(newValue, isFilter);

            return true;
        }

        public Boolean SetTextReal(String newValue, String newVisibleValue, out Boolean visibleValueChanged)
        {
            // The cache entry is written before the value is set, so the display text is ready
            // when the value changes; a null newValue throws here as a dictionary key.
            visibleValueChanged = !this._RelatedVisibleValue.ContainsKey(newValue) || this._RelatedVisibleValue[newValue] != newVisibleValue;
            if (visibleValueChanged)
            {
                this._RelatedVisibleValue[newValue] = newVisibleValue;
            }

            return this.SetTextReal(newValue);
        }

		public Boolean SetTextEdit(String newValue, Boolean isFilter, Boolean isOffline)
		{
			// Code fields are upper-cased when entered offline, except in filters.
			if (isOffline && isFilter == false && this.Field.IsCode)
                newValue = newValue.ToUpper();

            // The edited text is parsed through a fresh value of the field's type, so format
            // conversion happens without touching ValueModified until the real value is compared.
            IFieldValue newValueTemp = FieldValueFactory.Create(this.Field);
			newValueTemp.SetEditable(newValue, isFilter);
			// Filters take GetReal, other fields GetRealNullable, so an empty entry can become
			// null outside filters.
			return this.SetTextReal(isFilter ? newValueTemp.GetReal() : newValueTemp.GetRealNullable(), isFilter);
		}

        /// <summary>
		/// Resetuje now¹ (zmodyfikowan¹) wartoœæ u¿ywanego typu przypisuj¹c do niej wartoœæ poprzedni¹ (pierwotn¹). Nie modyfikuje wartoœci pierwotnej.
		/// </summary>
        public void ResetModification()
        {
            // Copies the original real value into the existing modified object instead of cloning,
            // keeping its identity.
            this.ValueModified.SetReal(this.ValueOriginal.GetRealNullable(), false);
        }

        public void FinishUpdate(CardItem newItem)
        {
            this.ValueModified = newItem.ValueModified.Clone();
            this.ValueOriginal = newItem.ValueOriginal.Clone();

            // Visible texts from the new item are merged, not replaced, so entries for other real
            // values stay cached.
            this.MergeRelatedVisibleValues(newItem);
        }

        public void MergeRelatedVisibleValues(CardItem newItem)
        {
            foreach (var nextRelValue in newItem._RelatedVisibleValue)
            {
                this._RelatedVisibleValue[nextRelValue.Key] = nextRelValue.Value;
            }
        }

        internal bool SetOptionIndex(int index)
        {
            // Reading the option throws ArgumentOutOfRangeException for an index outside
            // Field.Options before any change is made.
            var option = this.Field.Options[index];
            var cardOption = (OptionFieldValue)this.ValueModified;
            if (cardOption.IsNull == false)
            {
                // The stored option is compared by index, so re-selecting the current option
                // reports no change.
                if (cardOption.RealObject.Value == index)
                    return false;
            }
            cardOption.RealObject = index;
            return true;
        }

        private void StoreRelatedVisibleValue(IFieldValue realValue, IFieldValue relatedValue)
        {
            if (relatedValue != null)
            {
                this._RelatedVisibleValue[realValue.GetReal()] = relatedValue.GetVisible(false, this.Field.IsFilter);
            }
        }

        public bool IsRelatedVisibleValueSet
        {
            get
            {
                return this._RelatedVisibleValue.ContainsKey(this.ValueModified.GetReal());
            }
        }

        internal void SaveTextField(String value)
        {
            // Empty or null text is ignored, so this never clears a field.
            if (this.Field.IsEditable && string.IsNullOrEmpty(value) == false)
                this.SetTextReal(value);
        }

        public IFieldValue GetValue(CardItemValueType type)
        {
            switch(type)
            {
                case CardItemValueType.Original:
                    return this.ValueOriginal;
                case CardItemValueType.Modified:
                    return this.ValueModified;
                default:
                    // Only Original and Modified are valid; any other enum value throws.
                    throw new Exception("Invalid card item value type");
            }
        }

		public Relation GetRelation(CardItemValueType type)
		{
			switch (type)
			{
				case CardItemValueType.Original:
					return this.RelationOriginal;
				case CardItemValueType.Modified:
					return this.Relation;
				default:
					throw new Exception("Invalid card item value type");
			}
		}

        public Boolean IsMinValueSet(CardItemValueType valueType)
        {
            return this.GetValue(valueType).IsMinValue;
        }

        public Boolean HasValue(CardItemValueType valueType)
        {
            return this.GetValue(valueType).HasValue;
        }

        public Boolean IsRFID
        {
            // Assumes RelatedPage is set whenever a relation exists.
            get { return this.Relation != null && this.Relation.RelatedPage.IsRFIDPage; }
        }

        public override string ToString()
        {
            var res = new StringBuilder();
            // Debug text like "Name:\n O=\"real\"\n M=\"real\"".
            res.AppendFormat("{0}:", this.Field.Name);
            res.AppendLine();
            res.AppendFormat(" O=\"{0}\"", this.ValueOriginal.GetReal());
            res.AppendLine();
            res.AppendFormat(" M=\"{0}\"", this.ValueModified.GetReal());
            return res.ToString();
        }
    }
}
