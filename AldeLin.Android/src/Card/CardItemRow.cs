/*
 * Holds the display and edit state of one field row on a card. The constructor copies the field's
 * metadata into read-only properties and starts empty lists of extra actions and cacheable images;
 * callers then fill those lists and toggle IsFocused. The colour, extra-action, barcode and image
 * getters are worked out on each read from that state. So they change with focus, with the list
 * contents and with CurrentCacheableImageIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public class CardItemRow
    {
        private MNColor _NameColor;
        private MNColor _ValueColor;

        public string Name { get; private set; }
        public string FieldName { get; private set; }
        public bool IsRequiredForInsert { get; private set; }
        public MNColor NameColor
        {
            get
            {
                // A null colour, or either default name colour, is replaced by the default for the
                // current focus: White when focused, FirstLine otherwise. This makes the defaults
                // follow focus changes. Any other colour assigned through the setter is kept as
                // is. Example: a row set to a custom colour keeps it when focused, while a row
                // left at FirstLine turns White.
                if (_NameColor == null || _NameColor.Type == MNColorType.FirstLine ||
                    _NameColor.Type == MNColorType.White)
                {
                    if (this.IsFocused)
                    {
                        this._NameColor = new MNColor(MNColorType.White);
                    }
                    else
                    {
                        this._NameColor = new MNColor(MNColorType.FirstLine);
                    }
                }
                return _NameColor;
            }
            set
            {
                _NameColor = value;
            }
        }
        public MNColor ValueColor
        {
            get
            {
                // An unavailable row always shows DisabledName, overriding any assigned colour.
                // Otherwise null, Black or White is swapped for White when focused and Black when
                // not, and other assigned colours stay.
                if (this.IsNotAvailable)
                {
                    this._ValueColor = new MNColor(MNColorType.DisabledName);
                }
                else if (_ValueColor == null || _ValueColor.Type == MNColorType.Black || _ValueColor.Type == MNColorType.White)
                {
                    if (this.IsFocused)
                    {
                        this._ValueColor = new MNColor(MNColorType.White);
                    }
                    else
                    {
                        this._ValueColor = new MNColor(MNColorType.Black);
                    }
                }
                return _ValueColor;
            }
            set
            {
                this._ValueColor = value;
            }
        }
        public List<ExtraActionItem> ExtraActions { get; private set; }
        public bool IsUpdateInProgress { get; set; }
        public bool IsModified { get; set; }

        public string VisibleValue { get; set; }
        public string EditableValue { get; set; }

        public bool IsEditable { get; set; }
        public bool IsReadOnly { get; set; }

        public bool IsLookup { get; private set; }

        public bool IsFilter { get; private set; }

        public int DataLength { get; private set; }

        public bool IsBoolean { get; private set; }

        public bool IsOption { get; private set; }

        public Field Field { get; private set; }

        public bool IsQuantity { get; private set; }

        // whether this row is selected
        public bool IsFocused { get; set; }

        public MNColor BackgroundColor
        {
            // Focus switches the background to White; the two cacheable colour getters below
            // switch to RowColor when focused, and to MaterialBlue or MnBlue otherwise.
            get { return new MNColor(this.IsFocused ? MNColorType.White : MNColorType.RowColor); }
        }

        public MNColor CacheableArrowColor
        {
            get { return this.IsFocused ? new MNColor(MNColorType.RowColor) : new MNColor(MNColorType.MaterialBlue); }
        }

        public MNColor CacheableFontColor
        {
            get { return this.IsFocused ? new MNColor(MNColorType.RowColor) : new MNColor(MNColorType.MnBlue); }
        }

        public bool IsQuantityVisible
        {
            // The row, the field and IsQuantity must all allow it. Field is dereferenced here, so
            // it must be set, which both constructors do.
            get { return this.IsQuantity && this.IsEditable && this.Field.IsEditable; }
        }

        public double? QuantityIncrement { get; private set; }

        public bool IsBarcode
        {
            get
            {
                // The barcode action is recognised only by its id, and the getters below keep it
                // apart from every other extra action.
                return ExtraActions.Any(x => x.Id == "EXAC_ID_BARCODE");
            }
        }

        public bool HasExtraAction
        {
            get
            {
                // Filter rows never report an extra action; other rows do when at least one action
                // other than the barcode one is present.
                return !IsFilter ? ExtraActions.Any(x => x.Id != "EXAC_ID_BARCODE") : false;
            }
        }

        public string ExtraActionIcon
        {
            get
            {
                // ExtraActionIcon and ExtraActionId both pick the first non-barcode action in list
                // order, so they describe the same item; both return null when there is none.
                ExtraActionItem extraAction = ExtraActions.FirstOrDefault(x => x.Id != "EXAC_ID_BARCODE");
                if (extraAction == null)
                {
                    return null;
                }
                return extraAction.ImageNameOrPath;
            }
        }

        public string ExtraActionId
        {
            get
            {
                ExtraActionItem extraAction = ExtraActions.FirstOrDefault(x => x.Id != "EXAC_ID_BARCODE");
                if (extraAction == null)
                {
                    return null;
                }
                return extraAction.Id;
            }
        }

        public string BarcodeId
        {
            get
            {
                // Returns the barcode id constant itself when such an action exists, otherwise
                // null.
                return ExtraActions.Any(x => x.Id == "EXAC_ID_BARCODE") ? "EXAC_ID_BARCODE" : null;
            }
        }

        public string BarcodeIcon
        {
            get
            {
                ExtraActionItem barcodeExtra = ExtraActions.FirstOrDefault(x => x.Id == "EXAC_ID_BARCODE");
                if (barcodeExtra == null)
                {
                    return null;
                }
                return barcodeExtra.ImageNameOrPath;
            }
        }

        public IList<CacheableImageInfo> CacheableImages { get; set; }

        /// <summary>
        /// A negative index, or one that does not lie inside CacheableImages, means no image is
        /// shown.
        /// </summary>
        public string CurrentImagePath
        {
            get
            {
                // Reads CacheableImages.Count, so the list must not be replaced by null; the same
                // bounds check guards the title and field-name getters below.
                if (this.CurrentCacheableImageIndex < 0 || this.CurrentCacheableImageIndex >= this.CacheableImages.Count)
                {
                    return null;
                }
                return this.CacheableImages[this.CurrentCacheableImageIndex].ImagePath;
            }
        }

        public string CurrentImageTitle
        {
            get
            {
                if (this.CurrentCacheableImageIndex < 0 || this.CurrentCacheableImageIndex >= this.CacheableImages.Count)
                {
                    return null;
                }
                return this.CacheableImages[this.CurrentCacheableImageIndex].Title;
            }
        }

        public string CurrentFieldName
        {
            get
            {
                if (this.CurrentCacheableImageIndex < 0 || this.CurrentCacheableImageIndex >= this.CacheableImages.Count)
                {
                    return null;
                }
                return this.CacheableImages[this.CurrentCacheableImageIndex].FieldName;
            }
        }

        public bool IsCacheableImage
        {
            get
            {
                // True whenever the list holds entries, even if their paths are empty.
                return this.CacheableImages.Count > 0;
            }
        }

        /// <summary>
        /// Index into CacheableImages of the image being shown; the getters above treat any
        /// out-of-range value as no image.
        /// </summary>
        public int CurrentCacheableImageIndex { get; set; }

        public bool IsPrevImage
        {
            get
            {
                if (this.CurrentCacheableImageIndex > 0)
                {
                    // Looks for an earlier entry with a non-empty path, skipping blank ones.
                    // Example: index 2 over paths ["", "a", "b"] takes the first two entries,
                    // finds "a" and returns true; index 1 over the same list returns false.
                    return this.CacheableImages.Take(this.CurrentCacheableImageIndex).Count(cii => !string.IsNullOrEmpty(cii.ImagePath)) > 0;
                }
                return false;
            }
        }

        public bool IsNextImage
        {
            get
            {
                if (this.CurrentCacheableImageIndex >= 0)
                {
                    // Looks for any later entry with a non-empty path; an index at or past the end
                    // skips everything and yields false. Example: index 0 over ["a", "", "c"]
                    // finds "c" and returns true.
                    return this.CacheableImages.Skip(this.CurrentCacheableImageIndex + 1).Count(cii => !string.IsNullOrEmpty(cii.ImagePath)) > 0;
                }
                return false;
            }
        }

        public bool IsMultilineText { get; private set; }

        public FieldType FieldType { get; private set; }

        public IList<MNMenuItem> ContextMenuItems { get; private set; }

        public bool IsNotAvailable { get; private set; }

        /// <summary>
        /// field must not be null because its members are read here; contextMenuItems is stored as
        /// given and may be null.
        /// </summary>
        public CardItemRow(string name, string visibleValue, string editableValue, Field field, bool isRequiredForInsert, bool isLookup, bool isNotAvailable, IList<MNMenuItem> contextMenuItems)
        {
            Name = name;
            VisibleValue = visibleValue;
            EditableValue = editableValue;
            FieldName = field.Name;
            Field = field;
            IsRequiredForInsert = isRequiredForInsert;
            IsFilter = field.IsFilter;
            IsQuantity = field.IsQuantity;
            QuantityIncrement = field.QuantityIncrement;
            IsMultilineText = field.IsMultilineText;
            IsLookup = isLookup;

            FieldType = field.Type;
            IsBoolean = field.IsBoolean;
            DataLength = field.DataLength;
            IsOption = field.IsOption;

            // Both lists start empty, so the barcode, extra-action and image getters can enumerate
            // them without null checks.
            ExtraActions = new List<ExtraActionItem>();
            CacheableImages = new List<CacheableImageInfo>();

            ContextMenuItems = contextMenuItems;
            IsNotAvailable = isNotAvailable;
        }

        /// <summary>
        /// Row labelled with the field's localized name, with no values, not required, available
        /// and without context menu items.
        /// </summary>
        public CardItemRow(Field field, bool isLookup)
            : this(field.LocalizedName, null, null, field, false, isLookup, false, null)
        {
        }
    }

    /// <summary>
    /// One image entry a row can page through: its path, title and field name.
    /// </summary>
    public class CacheableImageInfo
    {
        public string ImagePath { get; set; }
        public string Title { get; set; }
        public string FieldName { get; set; }
    }
}
