/*
 * Wraps one card field row (CardItemRow) for data binding. Most properties read straight through
 * to the current Row, while the displayed value lives in a separate ScrollTextViewModel that is
 * kept in step by hand. A new model row arrives through Update, which compares the old and new
 * rows, swaps Row and then raises property-changed notifications for whatever differed. The
 * OnPropertyChanged overloads instead translate single model-change enums into the view property
 * names bound in the UI. Row is null only after Destroy, and only NameColor, ValueColor,
 * BackgroundColor and the two Cacheable color getters guard against that.
 */
using GalaSoft.MvvmLight;
using AldeLin.Controls.ScrollText;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace AldeLin.Card
{
    public class CardItemRowViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the scrolling text shown as the value. It is created once and then changed in
        /// place by Update (Text and TextColor), so bindings to Value keep the same object when the
        /// row is replaced.
        /// </summary>
        private ScrollTextViewModel _Value = null;

        /// <summary>
        /// groupIndex records the group the row belongs to. It is stored without notification and
        /// overwritten on each Update.
        /// </summary>
        public CardItemRowViewModel(CardItemRow row, int groupIndex)
        {
            // Row is set first because ValueColor, read below for the text color, falls back to
            // HIGHLIGHT_FOREGROUND while Row is null.
            this.Row = row;
            // The text color is a new MNColor built from the R, G and B components of ValueColor
            // rather than the row's own color object.
            this._Value = new ScrollTextViewModel(null)
            {
                Text = row.VisibleValue,
                IsTextCenter = false,
                TextColor = new MNColor(ValueColor.R, ValueColor.G, ValueColor.B)
            };
            this.ExtraActions = new ObservableCollection<ExtraActionItem>();
            this.GroupIndex = groupIndex;
        }


        public CardItemRow Row { get; private set; }

        public int GroupIndex { get; private set; }

        public string Name
        {
            get
            {
                return this.Row.Name;
            }
        }
        
        public bool IsRequiredForInsert
        {
            get
            {
                return Row.IsRequiredForInsert;
            }
        }

        public MNColor NameColor
        {
            get
            {
                // When Row is null, as after Destroy, this getter returns a fixed color instead of
                // throwing.
                return this.Row != null ? this.Row.NameColor : MNColor.HIGHLIGHT_FOREGROUND;
            }
        }

        public MNColor ValueColor
        {
            get
            {
                return this.Row != null ? this.Row.ValueColor : MNColor.HIGHLIGHT_FOREGROUND;
            }
        }
		
        public string CacheableArrowPrevImagePath 
        {
            get
            {
                return this.Row.CacheableArrowPrevImagePath;
            }
        }

        public string CacheableArrowNextImagePath
        {
            get
            {
                return this.Row.CacheableArrowNextImagePath;
            }
        }

        public MNColor CacheableArrowColor
        {
            get
            {
                return this.Row != null ? this.Row.CacheableArrowColor : MNColor.HIGHLIGHT_FOREGROUND;
            }
        }

        public MNColor CacheableFontColor
        {
            get
            {
                return this.Row != null ? this.Row.CacheableFontColor : MNColor.HIGHLIGHT_FOREGROUND;
            }
        }

        public MNColor CheckBoxBorderColor
        {
            get
            {
                // A focused row gets PAGE_BACKGROUND as its check box border and other rows get
                // EXTRA_ACTION_COLOR. Update raises this property when focus differs.
                return this.Row.IsFocused ? MNColor.PAGE_BACKGROUND : MNColor.EXTRA_ACTION_COLOR;
            }
        }

		/// <summary>
		/// The setter raises no notification. Update reports a replacement by adding "ExtraActions"
		/// to its change list.
		/// </summary>
		public ObservableCollection<ExtraActionItem> ExtraActions
		{
			get;
			private set;
		}

        public bool IsUpdateInProgress
        {
            get
            {
                return this.Row.IsUpdateInProgress;
            }
        }

        public bool IsModified
        {
            get
            {
                return Row.IsModified;
            }
            set
            {
                // Writes through to the model row and notifies only on a real change, so setting
                // the same value twice raises nothing.
                if (Row.IsModified == value)
                {
                    return;
                }
                Row.IsModified = value;
                RaisePropertyChanged("IsModified");
            }
        }

        public string ModifiedImagePath
        {
            get
            {
                return this.Row.ModifiedImagePath;
            }
        }

        /// <summary>
        /// Oszlopnak a megjelenítendõ értéke
        /// Szöveg vagy lista elem esetében.
        /// </summary>
        /// <example>2014.01.01 10:15:00</example>
        public ScrollTextViewModel Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Uses reference comparison, so assigning the same ScrollTextViewModel is ignored,
                // and text edits inside it are not reported here.
                if (_Value == value)
                    return;

                _Value = value;
                RaisePropertyChanged("Value");
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.Row.IsReadOnly;
            }
        }

        public bool IsFilter
        {
            get
            {
                return this.Row.Field.IsFilter;
            }
        }

        public string FilterImagePath
        {
            get
            {
                return this.Row.FilterImagePath;
            }
        }

        public bool IsQuantityVisible
        {
            get
            {
                return this.Row.IsQuantityVisible;
            }
        }

        public string QuantityIncreaseImagePath
        {
            get
            {
                return this.Row.QuantityIncreaseImagePath;
            }
        }

        public string QuantityDecreaseImagePath
        {
            get
            {
                return this.Row.QuantityDecreaseImagePath;
            }
        }

        public bool AreQuantityImagePathesAvailable
        {
            get
            {
                // True only when both the increase and the decrease image paths are non-empty; a
                // single missing path makes it false.
                return !String.IsNullOrEmpty(this.QuantityIncreaseImagePath) && !String.IsNullOrEmpty(this.QuantityDecreaseImagePath);
            }
        }
				
		
		public bool IsBarcode
		{
			get
			{
				return this.Row.IsBarcode;
			}
		}

		public bool HasExtraAction
		{
			get
			{
				return this.Row.HasExtraAction;
			}
		}

		public string ExtraActionIcon
		{
			get
			{
				return this.Row.ExtraActionIcon;
			}
		}
		
		public string ExtraActionId
		{
			get
			{
				return this.Row.ExtraActionId;
			}
		}

		public string BarcodeId
		{
			get
			{
				return this.Row.BarcodeId;
			}
		}

		public string BarcodeIcon
		{
			get
			{
				return this.Row.BarcodeIcon;
			}
		}
		
		public string CurrentImagePath
		{
			get
			{
				return this.Row.CurrentImagePath;
			}
		}

        public string CurrentImageTitle
        {
            get
            {
                return this.Row.CurrentImageTitle;
            }
        }

        public bool IsMultilineText
        {
            get
            {
                return this.Row.IsMultilineText;
            }
        }

		public bool IsPrevImage
		{
			get
			{
				return this.Row.IsPrevImage;
			}
		}

		public bool IsNextImage
		{
			get
			{
				return this.Row.IsNextImage;
			}
		}

        public MNColor BackgroundColor
        {
            get
            {
                return this.Row != null ? this.Row.BackgroundColor : MNColor.PAGE_BACKGROUND;
            }
        }

        /// <summary>
        /// These flags and Padding raise no change notification, so a binding sees a new value only
        /// when something else raises it.
        /// </summary>
        public bool IsLastItemInOpenedGroup { get; set; }

        public bool IsFirstItemInOpenedGroup { get; set; }

        public bool IsBooleanControlVisible
        {
            get
            {
                return this.Row.IsBooleanVisible;
            }
        }
        /// <summary>
        /// Virtual so a derived class can change which property name is notified for boolean
        /// visibility. Update and OnPropertyChanged use this instead of a literal.
        /// </summary>
        public virtual string IsBooleanControlVisiblePropertyName
        {
            get
            {
                return "IsBooleanControlVisible";
            }
        }

        public bool BooleanValue
        {
            get
            {
                // A null BooleanValue on the row reads as false.
                return !this.Row.BooleanValue.HasValue ? false : this.Row.BooleanValue.Value;
            }
        }

        public int Padding { get; set; }

        /// <summary>
        /// Compares the current Row with otherRow field by field and collects the names of the view
        /// properties to refresh, then swaps Row and raises them. All comparisons must run before
        /// the swap near the end, because afterwards both sides would be the same row. Duplicate
        /// names are not removed, so NameColor can be raised up to three times.
        /// </summary>
        public void Update(CardItemRow otherRow, int groupIndex)
        {
            var changes = new List<string>();
            if (this.Row.IsModified != otherRow.IsModified)
            {
                changes.Add("IsModified");
            }
            // The visible text is written into the shared _Value at once. BooleanValue is raised
            // along with Value whenever the visible text differs.
            if (_Value.Text != otherRow.VisibleValue)
            {
                _Value.Text = otherRow.VisibleValue;
                changes.Add("Value");
                changes.Add("BooleanValue");
            }

            if (this.Row.IsEditable != otherRow.IsEditable)
            {
                changes.Add("IsEditable");
                changes.Add("IsQuantityVisible");
                changes.Add("NameColor");
            }

            if (this.Row.IsReadOnly != otherRow.IsReadOnly)
            {
                changes.Add("IsReadOnly");
                changes.Add(this.IsBooleanControlVisiblePropertyName);
            }
            if (this.Row.IsRequiredForInsert != otherRow.IsRequiredForInsert)
            {
                changes.Add("NameColor");
            }
            if (this.Row.IsUpdateInProgress != otherRow.IsUpdateInProgress)
            {
                changes.Add("IsUpdateInProgress");
            }
            // Rows with a cacheable image always get their image properties raised, whether or not
            // the image changed.
            if (otherRow.IsCacheableImage)
            {
                changes.Add("CurrentImagePath");
                changes.Add("CurrentImageTitle");
                changes.Add("IsPrevImage");
                changes.Add("IsNextImage");
            }
            if(this.Row.IsMultilineText != otherRow.IsMultilineText)
            {
                changes.Add("IsMultilineText");
            }
            if (this.Row.Name != otherRow.Name)
            {
                changes.Add("Name");
            }
            if (this.Row.IsBooleanVisible != otherRow.IsBooleanVisible)
            {
                changes.Add(this.IsBooleanControlVisiblePropertyName);
            }

            changes.Add("NameColor"); //mivel a Color objektum a new értékadásnál minden esetben más lessz
            changes.Add("ValueColor"); //mivel a Color objektum a new értékadásnál minden esetben más lessz

            var iconSetChanged = false;
            // The extra-action icon set counts as changed when the counts differ or any position
            // differs in Id or ImageNameOrPath. For example, old [A, B] and new [A, C] differ at
            // index 1, so the loop stops there with iconSetChanged true.
            if (this.Row.ExtraActions.Count == otherRow.ExtraActions.Count)
            {
                for (var i = 0; i < this.Row.ExtraActions.Count; i++)
                {
                    if (this.Row.ExtraActions[i].Id != otherRow.ExtraActions[i].Id
                        || this.Row.ExtraActions[i].ImageNameOrPath != otherRow.ExtraActions[i].ImageNameOrPath)
                    {
                        iconSetChanged = true;
                        break;
                    }
                }
            }
            else
            {
                iconSetChanged = true;
            }

            // The collection is rebuilt from the new row on every call, but "ExtraActions" and the
            // icon-related names are raised only when the set changed.
            this.ExtraActions = new ObservableCollection<ExtraActionItem>(otherRow.ExtraActions);
            if (iconSetChanged)
            {
                changes.Add("ExtraActions");
                changes.Add("IsBarcode");
                changes.Add("HasExtraAction");
                changes.Add("ExtraActionIcon");
                changes.Add("BarcodeIcon");
                changes.Add("IconCount");
            }

            if (this.Row.IsFocused != otherRow.IsFocused)
            {
                changes.Add("BackgroundColor");
                changes.Add("CheckBoxBorderColor");
            }

            // Row is replaced before the notifications are raised so bindings read the new values.
            // The text color is rebuilt afterwards so it follows the new row's ValueColor.
            this.Row = otherRow;
            _Value.TextColor = new MNColor(ValueColor.R, ValueColor.G, ValueColor.B);

            foreach (var change in changes)
                RaisePropertyChanged(change);

            // GroupIndex is updated after the notifications and raises none itself.
            this.GroupIndex = groupIndex;
        }

        /// <summary>
        /// Counts the action icons shown on the row: one for a barcode, one for an extra action,
        /// and two for the quantity increase and decrease buttons. For example, a barcode row with
        /// visible quantity gives 1 + 2 = 3.
        /// </summary>
        public int IconCount
        {
            get
            {
                var retVal = 0;
                if (IsBarcode)
                {
                    retVal++;
                }
                if (HasExtraAction)
                {
                    retVal++;
                }
                if (IsQuantityVisible)
                {
                    retVal += 2;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Handles a change inside one of the row's collections. Only a Replace in ExtraActions
        /// produces a notification, for BarcodeIcon; every other combination raises nothing.
        /// </summary>
        public void OnPropertyChanged(CardItemRowProperty change, int itemIndex, CardItemRowCollectionItemProperty itemChange)
        {
            var changes = new List<string>();
            if (change == CardItemRowProperty.ExtraActions && itemChange == CardItemRowCollectionItemProperty.Replace)
            {
                changes.Add("BarcodeIcon");
            }

            foreach (var ch in changes)
                RaisePropertyChanged(ch);
        }

        /// <param name="change"></param>
        public void OnPropertyChanged(CardItemRowProperty change)
        {
            // Maps one model property change to the view property names that depend on it; for
            // example, VisibleValue becomes "Value" and Padding becomes "Margin". Anything not
            // listed falls to the final else and raises the enum member's own name, so such a name
            // must match a property here for a binding to update.
            var changes = new List<string>();
            if (change == CardItemRowProperty.VisibleValue)
            {
                changes.Add("Value");
            }
            else if (change == CardItemRowProperty.IsEditable)
            {
                changes.Add(change.ToString());
                changes.Add("IsQuantityVisible");
                changes.Add("NameColor");
            }
            else if (change == CardItemRowProperty.IsFocused)
            {
                changes.Add("NameColor");
            }
            else if (change == CardItemRowProperty.BackgroundColor)
            {
                changes.Add(CardItemRowProperty.BackgroundColor.ToString());
                changes.Add("NameColor");
                changes.Add("ValueColor");
                changes.Add("CheckBoxBorderColor");

                // The cacheable colors are raised only when the row shows a cacheable image.
                if (Row.IsCacheableImage)
                {
                    changes.Add("CacheableFontColor");
                    changes.Add("CacheableArrowColor");
                }
            }
            else if (change == CardItemRowProperty.CurrentCacheableImageIndex)
            {
                // Moving to another cached image changes the path, the title and both arrow flags
                // together.
                changes.Add("CurrentImagePath");
                changes.Add("CurrentImageTitle");
                changes.Add("IsPrevImage");
                changes.Add("IsNextImage");
            }
            else if (change == CardItemRowProperty.BooleanValue)
            {
                // A boolean change also re-raises the boolean control visibility through the
                // overridable name.
                changes.Add(CardItemRowProperty.BooleanValue.ToString());
                changes.Add(this.IsBooleanControlVisiblePropertyName);
            }
            else if (change == CardItemRowProperty.Padding)
            {
                changes.Add("Margin");
            }
            else
            {
                changes.Add(change.ToString());
            }
            foreach (var ch in changes)
            {
                RaisePropertyChanged(ch);
            }
        }

        /// <summary>
        /// Lets callers make the boolean control re-read BooleanValue without any model change.
        /// </summary>
        public void RefreshBoolean()
        {
            RaisePropertyChanged("BooleanValue");
        }

        /// <summary>
        /// Replaces ExtraActions with an empty collection and releases Row, raising no notification
        /// for either. Afterwards, getters that read Row without a null check throw.
        /// </summary>
        public void Destroy()
        {
            this.ExtraActions = new ObservableCollection<ExtraActionItem>();
            this.Row = null;
        }

    }
}
