using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Style;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card
{
    /// <summary>
    /// A view-model row for one field of a record. Setters record which properties changed in a
    /// shared dictionary keyed by row index, so the UI refreshes only those properties.
    /// </summary>
    public class CardItemRow
    {
        /// <summary>
        /// This property is used to lazy load the properties (on change) instead of whole item (card is in managed object) or whole page (listpagecontroller)
        /// </summary>
        private Dictionary<int, List<CardItemRowPropertyChangeInfo>> _Changes;

        /// <summary>
        /// The row is embedded in a Listpage the row index inside it
        /// In card page the row Index from Card-> isCardItemVisible
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The style of the control of the name from settings then save here
        /// </summary>
        private FontStyle _NameFontStyle;

        /// <summary>
        /// The style of the control of the value from settings then save here
        /// </summary>
        private FontStyle _ValueFontStyle;

        private string _Name;
        /// <summary>
        /// Name of the filed
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Every setter returns early on an equal value, so assigning the same value never
                // records a change.
                if (_Name == value)
                {
                    return;
                }
                _Name = value;
                StorePropertyChange(CardItemRowProperty.Name);
            }
        }

        private bool _IsRequiredForInsert;
        /// <summary>
        /// Does the field is mandatory for inserting
        /// </summary>
        public bool IsRequiredForInsert
        {
            get
            {
                return _IsRequiredForInsert;
            }
            set
            {
                if (_IsRequiredForInsert == value)
                {
                    return;
                }
                _IsRequiredForInsert = value;
                StorePropertyChange(CardItemRowProperty.IsRequiredForInsert);
            }
        }

        private MNColor _NameColor;
        /// <summary>
        /// Color for the name label
        /// </summary>
        public MNColor NameColor
        {
            get
            {
                // The stored colour is replaced by the default when it is null, a first-line or
                // highlight colour, or equal to the name font colour. This lets the colour follow
                // focus changes: an unfocused row goes back to the font colour once focus leaves.
                if (_NameColor == null || _NameColor.Type == MNColorType.FirstLine || _NameColor == _NameFontStyle.TextColor || _NameColor.Type == MNColorType.HighlightForeground)  //When no color was set for the field then set the default color
                {
                    if (IsFocused)
                    {
                        // This getter writes _NameColor directly, so the choice made here is never
                        // recorded as a change.
                        _NameColor = MNColor.HIGHLIGHT_FOREGROUND;
                    }
                    else
                    {
                        _NameColor = _NameFontStyle.TextColor;
                    }
                }
                return _NameColor;
            }
            set
            {
                if (_NameColor == value)
                {
                    return;
                }
                _NameColor = value;
                StorePropertyChange(CardItemRowProperty.NameColor);
            }
        }

        private MNColor _ValueColor;
        /// <summary>
        /// Color for the value label
        /// </summary>
        public MNColor ValueColor
        {
            get
            {
                // An unavailable value always shows the disabled caption colour, whatever colour
                // was set. That is why the IsNotAvailable setter also records a ValueColor change.
                if (IsNotAvailable)
                {
                    return MNColor.CARD_DISABLED_CAPTION;
                }
                // Black and white count as "no colour set" and fall back to the focus-dependent
                // default. Unlike NameColor, nothing is written back to the field.
                if (_ValueColor == null || _ValueColor.Type == MNColorType.Black || _ValueColor.Type == MNColorType.White) //When no color was set for the field then set the default color
                {
                    if (IsFocused)
                    {
                        return MNColor.HIGHLIGHT_FOREGROUND;
                    }
                    return _ValueFontStyle.TextColor;
                }
                return _ValueColor;
            }
            set
            {
                if (_ValueColor == value)
                {
                    return;
                }
                _ValueColor = value;
                StorePropertyChange(CardItemRowProperty.ValueColor);
            }
        }

        /// <summary>
        /// Extra action icons to display on card item row
        /// </summary>
        public List<ExtraActionItem> ExtraActions { get; private set; }

        private bool _IsUpdateInProgress;
        /// <summary>
        /// is the server call in progress
        /// </summary>
        public bool IsUpdateInProgress
        {
            get 
            {
                return _IsUpdateInProgress;
            }
            set
            {
                if (_IsUpdateInProgress == value)
                {
                    return;
                }
                _IsUpdateInProgress = value;
                StorePropertyChange(CardItemRowProperty.IsUpdateInProgress);
            }
        }

        private bool _IsModified;
        /// <summary>
        /// had the value of the field changed without sending it to the server (eg: lookup, date formating, number modification etc)
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _IsModified;
            }
            set
            {
                if (_IsModified == value)
                {
                    return;
                }
                _IsModified = value;
                StorePropertyChange(CardItemRowProperty.IsModified);
            }
        }

        private string _VisibleValue;
        /// <summary>
        /// value retunred by the server, usually we set it from live call or after value change callback
        /// </summary>
        public string VisibleValue
        {
            get
            {
                return _VisibleValue;
            }
            set
            {
                if (_VisibleValue == value)
                {
                    return;
                }
                _VisibleValue = value;
                StorePropertyChange(CardItemRowProperty.VisibleValue);
            }
        }

        private string _EditableValue;
        /// <summary>
        /// Value from the field is editable isabled then it is the value that was send up pn type to server else the same as visible value
        /// </summary>
        public string EditableValue
        {
            get
            {
               return _EditableValue;
            }
            set
            {
                if (_EditableValue == value)
                {
                    return;
                }
                _EditableValue = value;
                StorePropertyChange(CardItemRowProperty.EditableValue);
            }
        }

        private bool _IsEditable;
        /// <summary>
        /// Is its value is editable the logic is: calc value from the card (securities) with the flags set from settings page (Field and Page both has it)
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _IsEditable;
            }
            set
            {
                if (_IsEditable == value)
                {
                    return;
                }
                _IsEditable = value;
                StorePropertyChange(CardItemRowProperty.IsEditable);
            }
        }

        private bool _IsReadOnly;
        /// <summary>
        /// Can the field be updated. If IsFilter == true then it can not be changed in any kind
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
               return _IsReadOnly;
            }
            set
            {
                if (_IsReadOnly == value)
                {
                    return;
                }
                _IsReadOnly = value;
                StorePropertyChange(CardItemRowProperty.IsReadOnly);
            }
        }

        /// <summary>
        /// Does the field has lookup
        /// </summary>
        public bool IsLookup { get; private set; }

        /// <summary>
        /// The Field of the cart item row @see Field
        /// </summary>
        public Field Field { get; private set; }

        private bool _IsFocused;
        /// <summary>
        /// Is field focused on card page
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                if (_IsFocused == value)
                {
                    return;
                }
                _IsFocused = value;
                StorePropertyChange(CardItemRowProperty.IsFocused);
            }
        }

        /// <summary>
        /// Color of the background of the field will be PageBackground or Highlight background depending on
        /// the field is focused or not.
        /// </summary>
        public MNColor BackgroundColor
        {
            get
            {
                if (IsFocused)
                {
                    return MNColor.HIGHLIGHT_BACKGROUND;
                }
                return MNColor.PAGE_BACKGROUND;
            }
        }

        /// <summary>
        /// Color of the cacheable left and right arrows will be black or white
        /// </summary>
        public MNColor CacheableArrowColor
        {
            get
            {
                // return White when highlighted otherwise black
                return new MNColor(IsFocused ? MNColorType.White : MNColorType.Black);
            }
        }

        /// <summary>
        /// Color of the cacheable left, right arrows and the image title will be black or white
        /// </summary>
        public MNColor CacheableFontColor
        {
            get
            {
                if (IsFocused)
                {
                    return new MNColor(MNColorType.HighlightForeground);
                }
                return _NameFontStyle.TextColor;
            }
        }

        /// <summary>
        /// Should the plus minus images appear on the ui or not
        /// </summary>
        public bool IsQuantityVisible
        {
           get
            {
                // All three conditions must hold, on both the row and its field, and PostInit must
                // not have asked to hide the quantity controls. Field must be non-null.
                return this.Field.IsQuantity && IsEditable && Field.IsEditable && !_HideQuantity;
            }
        }
    
        /// <summary>
        /// Returns the quantity increment
        /// </summary>
        public double? QuantityIncrement
        {
            get
            {
                return Field.QuantityIncrement;
            }
        }

        /// <summary>
        /// Path for the quantity image to save the storage using
        /// </summary>
        public string QuantityIncreaseImagePath { get; private set; }

        /// <summary>
        /// Path for the quantity image to save the storage using
        /// </summary>
        public string QuantityDecreaseImagePath { get; private set; }

        /// <summary>
        /// Is boolean switch visible
        /// </summary>
        public bool IsBooleanVisible
        {
            get
            {
                // The switch is hidden when the editable value does not convert to a boolean
                // (null), for filter fields, and for fields required for insert.
                return this.Field.IsBoolean && this.IsEditable &&
                    !this.IsRequiredForInsert &&
                    this.BooleanValue.HasValue && !Field.IsFilter;
            }
        }

        /// <summary>
        /// Boolean value from string
        /// </summary>
        public bool? BooleanValue
        {
            get
            {
                // Non-boolean fields always give null. This makes IsBooleanVisible false for them.
                return this.Field.IsBoolean ? FieldValues.BooleanFieldValue.VisibleValueToBoolean(this.EditableValue) : (bool?)null;
            }
        }

        /// <summary>
        /// Is barcode read allowed on the item
        /// </summary>
        public bool IsBarcode
        {
            get
            {
                // The barcode action is recognised only by this fixed id. All the barcode and
                // extra-action members below must use the same string.
                return ExtraActions.Any(x => x.Id == "EXAC_ID_BARCODE");
            }
        }

        /// <summary>
        /// Barcode focus state
        /// </summary>
        public bool? IsBarcodeFocused
        {
            get
            {
                var action = ExtraActions.FirstOrDefault(x => x.Id == "EXAC_ID_BARCODE");
                // Gives null when there is no barcode action, or when an action with that id was
                // added through AddExtraActionItem instead of AddBarcodeExtraActionItem.
                return (action is ExtraActionItemBarcode) ? ((ExtraActionItemBarcode)action).IsFocused : (bool?)null;
            }
        }

        /// <summary>
        /// Are there extra actions
        /// </summary>
        public bool HasExtraAction
        {
            get
            {
                //Filter extra actions do not have extra actions since we can't edit them
                return !Field.IsFilter && ExtraActions.Any(x => x.Id != "EXAC_ID_BARCODE");
            }
        }

        /// <summary>
        /// The Extra action icon id if any except for the barcode read
        /// </summary>
        public string ExtraActionIcon
        {
            get
            {
                // Only the first non-barcode action is exposed. Any further extra actions are
                // still stored but have no icon or id here.
                var action = ExtraActions.FirstOrDefault(x => x.Id != "EXAC_ID_BARCODE");
                return action == null ? null : action.ImageNameOrPath;
            }
        }

        /// <summary>
        /// The Extra action id if any except for the barcode read
        /// </summary>
        public string ExtraActionId
        {
            get
            {
                var action = ExtraActions.FirstOrDefault(x => x.Id != "EXAC_ID_BARCODE");
                return action == null ? null : action.Id;
            }
        }

        /// <summary>
        /// The barcode read id if any
        /// </summary>
        public string BarcodeId
        {
            get
            {
                return ExtraActions.Any(x => x.Id == "EXAC_ID_BARCODE") ? "EXAC_ID_BARCODE" : null;
            }
        }
        /// <summary>
        /// The Extra action icon id if any for the barcode read
        /// </summary>
        public string BarcodeIcon
        {
            get
            {
                var action = ExtraActions.FirstOrDefault(x => x.Id == "EXAC_ID_BARCODE");
                return action == null ? null : action.ImageNameOrPath;
            }
        }

        /// <summary>
        /// The cacheable images that can be browsed on this row
        /// </summary>
        public IList<CacheableImageInfo> CacheableImages { get; set; }

        /// <summary>
        /// Return current cacheable image path
        /// </summary>
        public string CurrentImagePath
        {
            get
            {
                var info = CurrentCacheableImage;
                return info == null ? null : info.ImagePath;
            }
        }

        /// <summary>
        /// Return current cacheable image title
        /// </summary>
        public string CurrentImageTitle
        {
            get
            {
                var info = CurrentCacheableImage;
                return info == null ? null : info.Title;
            }
        }

        /// <summary>
        /// Return current cacheable image field name
        /// </summary>
        public string CurrentCacheableFieldName
        {
            get
            {
                var info = CurrentCacheableImage;
                return info == null ? null : info.FieldName;
            }
        }

        /// <summary>
        /// Return current cacheable image
        /// </summary>
        public CacheableImageInfo CurrentCacheableImage
        {
            get
            {
                // A negative index, or an index at or past the list count, means no current image.
                return CurrentCacheableImageIndex < 0 || CurrentCacheableImageIndex >= CacheableImages.Count ? null : CacheableImages[CurrentCacheableImageIndex];
            }
        }

        /// <summary>
        /// Are there cacheable images
        /// </summary>
        public bool IsCacheableImage
        {
            get
            {
                // The constructor creates the list, so this is safe to call until CacheableImages
                // is set to null from outside.
                return CacheableImages.Count > 0;
            }
        }

        /// <summary>
        /// Defaults to 0, so a row that has any cacheable images points at the first one without a
        /// setter call.
        /// </summary>
        private int _CurrentCacheableImageIndex;

        /// <summary>
        /// What is the index of the current cachable image
        /// </summary>
        public int CurrentCacheableImageIndex
        {
            get
            {
                return _CurrentCacheableImageIndex;
            }
            set
            {
                if (_CurrentCacheableImageIndex == value)
                {
                    return;
                }
                _CurrentCacheableImageIndex = value;
                StorePropertyChange(CardItemRowProperty.CurrentCacheableImageIndex);
            }
        }

        /// <summary>
        /// Is there another image before the current one
        /// </summary>
        public bool IsPrevImage
        {
            get
            {
                // Entries with empty paths are skipped when deciding whether a previous image
                // exists. For example, at index 2 with paths [ "", "", "a" ] there is none.
                return CurrentCacheableImageIndex > 0 && CacheableImages.Take(CurrentCacheableImageIndex).Count(cii => !string.IsNullOrEmpty(cii.ImagePath)) > 0;
            }
        }

        /// <summary>
        /// Is there another image after the current one
        /// </summary>
        public bool IsNextImage
        {
            get
            {
                // Counts only entries after the current one that have a non-empty path. A negative
                // index always gives false.
                return CurrentCacheableImageIndex >= 0 && CacheableImages.Skip(CurrentCacheableImageIndex + 1).Count(cii => !string.IsNullOrEmpty(cii.ImagePath)) > 0;
            }
        }

        /// <summary>
        /// Does the field support multiline text
        /// </summary>
        public bool IsMultilineText
        {
            get
            {
                return this.Field.IsMultilineText;
            }
        }

        /// <summary>
        /// Shortcut to the field type
        /// </summary>
        public FieldType FieldType
        {
            get
            {
                return Field.Type;
            }
        }

        /// <summary>
        /// Context menu items for the field
        /// </summary>
        public IList<MNMenuItem> ContextMenuItems
        {
            get;
            private set;
        }

        private bool _IsNotAvailable;

        /// <summary>
        /// Is the field available for lookup or if the value is deleted on the nav server,
        /// value not available. This specifiper if the field is readonly because of it
        /// </summary>
        public bool IsNotAvailable
        {
            get
            {
                return _IsNotAvailable;
            }
            set
            {
                if (_IsNotAvailable == value)
                {
                    return;
                }
                _IsNotAvailable = value;
                StorePropertyChange(CardItemRowProperty.IsNotAvailable);
                // ValueColor depends on IsNotAvailable, so its change is recorded too; otherwise
                // the UI would keep the old colour.
                StorePropertyChange(CardItemRowProperty.ValueColor);
            }
        }


        /// <summary>
        /// Is there original value for the current field
        /// </summary>
        public bool HasOriginalValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Path for the filter icon
        /// </summary>
        public string FilterImagePath { get; private set; }

        /// <summary>
        /// Path for the modified image icon
        /// </summary>
        public string ModifiedImagePath { get; private set; }

        /// <summary>
        /// Path for the cacheable image prev arrow
        /// </summary>
        public string CacheableArrowPrevImagePath { get; private set; }

        /// <summary>
        /// Path for the cacheable image next arrow
        /// </summary>
        public string CacheableArrowNextImagePath { get; private set; }

        /// <summary>
        /// In which cases should we hide quantity.
        /// Do not use the field directly use the IsQuantityVisible
        /// </summary>
        private bool _HideQuantity;

        /// <summary>
        /// Field values are assigned to the backing fields directly, so construction records no
        /// changes. The changes dictionary is shared with the caller and must not be null.
        /// </summary>
        public CardItemRow(int index, Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes,
            string name, string visibleValue, string editableValue, Field field,
            bool isRequiredForInsert, bool isLookup, bool isNotAvailable, IList<MNMenuItem> contextMenuItems,
            bool isFocused, FontStyle nameFontStyle, FontStyle valueFontStyle,
            string quantityIncreaseImagePath, string quantityDecreaseImagePath, string filterImagePath, string modifiedImagePath,
            string chPrevArrowImagePath, string chNextArrowImagePath)
        {
            this.Index = index;
            this._Name = name;
            this._VisibleValue = visibleValue;
            this._EditableValue = editableValue;
            this.Field = field;
            this._IsRequiredForInsert = isRequiredForInsert;
            this.IsLookup = isLookup;
            this.ExtraActions = new List<ExtraActionItem>();
            this.CacheableImages = new List<CacheableImageInfo>();
            this._IsNotAvailable = isNotAvailable;
            this.ContextMenuItems = contextMenuItems;
            this._IsFocused = isFocused;
            this._Changes = changes;
            this._NameFontStyle = nameFontStyle;
            this._ValueFontStyle = valueFontStyle;
            this.QuantityIncreaseImagePath = quantityIncreaseImagePath;
            this.QuantityDecreaseImagePath = quantityDecreaseImagePath;
            this.FilterImagePath = filterImagePath;
            this.ModifiedImagePath = modifiedImagePath;
            this.CacheableArrowPrevImagePath = chPrevArrowImagePath;
            this.CacheableArrowNextImagePath = chNextArrowImagePath;
        }

        /// <summary>
        /// Uses the field's localized name and leaves the values, the menu items and the filter and
        /// modified icons null. Note that the left and right arrow paths are passed in a different
        /// position than in the main constructor.
        /// </summary>
        public CardItemRow(int index, Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes, Field field, bool isLookup, bool isFocused,
            FontStyle nameFontStyle, FontStyle valueFontStyle, string chLeftArrowImagePath, string chRightArrowImagePath, string quantityIncreaseImagePath, string quantityDecreaseImagePath)
            : this(index, changes, field.LocalizedName, null, null, field, false, isLookup,
            false, null, isFocused, nameFontStyle, valueFontStyle, quantityIncreaseImagePath, quantityDecreaseImagePath, null, null,
            chLeftArrowImagePath, chRightArrowImagePath)
        {
        }

        /// <summary>
        /// PostInit is used to set the item flags not known at the time of the construction it helps to use it outside of Card level.
        /// </summary>
        /// <param name="isUpdateInProgress">Is currently updatding to the serverr</param>
        /// <param name="isModified">Is the  field is modified waiting for an update to the server</param>
        /// <param name="isEditable">@see IsEditable</param>
        /// <param name="isReadOnly">@see IsReadOnly</param>
        /// <param name="hideQuantity">Should the quantity controls be hidden</param>
        /// <param name="hasOriginalValue">Has the field original value</param>
        public void PostInit(bool isUpdateInProgress, bool isModified, bool isEditable, bool isReadOnly, bool hideQuantity, bool hasOriginalValue)
        {
            // Unlike the constructor, PostInit goes through the setters, so any flag that differs
            // from its current value is recorded as a change. _HideQuantity and HasOriginalValue
            // are never recorded.
            this.IsUpdateInProgress = isUpdateInProgress;
            this.IsModified = isModified;
            this.IsEditable = isEditable;
            this.IsReadOnly = isReadOnly;
            this._HideQuantity = hideQuantity;
            this.HasOriginalValue = hasOriginalValue;
        }

        /// <summary>
        /// Add extra action @see ExtraActionItem 
        /// </summary>
        /// <param name="id">The id of the action</param>
        /// <param name="imageNameOrPath">The icon for the action</param>
        public void AddExtraActionItem(string id, string imageNameOrPath)
        {
            // The item index is the position in the list at the time of adding. It keys per-item
            // changes, so items must not be removed or reordered later.
            ExtraActions.Add(new ExtraActionItem(this.Index, ExtraActions.Count, id, imageNameOrPath, _Changes));
        }

        /// <summary>
        /// Add barcode extra action @see ExtraActionItem 
        /// </summary>
        public void AddBarcodeExtraActionItem(bool isFocused, string focusedImageNameOrPath, string notFocusedImageNameOrPath)
        {
            this.ExtraActions.Add(new ExtraActionItemBarcode(Index, this.ExtraActions.Count, isFocused, focusedImageNameOrPath, notFocusedImageNameOrPath, _Changes));
        }

        /// <summary>
        /// Add cachable image @see CacheableImageInfo 
        /// </summary>
        /// <param name="imagePath">The path of the image</param>
        /// <param name="title">The title of the image</param>
        /// <param name="fieldName">The name of the field the image belongs to</param>
        public void AddCacheableImage(string imagePath, string title, string fieldName)
        {
            this.CacheableImages.Add(new CacheableImageInfo(fieldName, this.Index, this.CacheableImages.Count, _Changes) { ImagePath = imagePath, Title = title });
        }

        /// <summary>
        /// Store a change into _Changes
        /// </summary>
        private void StorePropertyChange(CardItemRowProperty changedProperty)
        {
            List<CardItemRowPropertyChangeInfo> itemPropertyChanges;
            // Changes are grouped by row index. Each property is stored at most once per row until
            // the caller clears the dictionary, so repeated changes are merged.
            if (!_Changes.TryGetValue(this.Index, out itemPropertyChanges))
            {
                itemPropertyChanges = new List<CardItemRowPropertyChangeInfo>();
                _Changes[this.Index] = itemPropertyChanges;
            }
            else if (itemPropertyChanges.Any(cp => cp.Property == changedProperty))
            {
                return;
            }
            itemPropertyChanges.Add(new CardItemRowPropertyChangeInfo(changedProperty));
        }

        public override string ToString()
        {
            // Uses the raw field name, not the localized name.
            return string.Format("{0} = {1}", Field.Name, VisibleValue);
        }
    }
}
