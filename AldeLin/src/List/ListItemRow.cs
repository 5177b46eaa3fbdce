/*
 * Holds the display state of one row in a list: its text lines and grid texts, field values,
 * style, focus, selection, open state, quick action, RFID reading and read status. Most setters
 * compare against the stored value and then record the property in a change dictionary that the
 * caller hands in, keyed by the row's Index, so the caller can refresh only what changed. Colour
 * properties are computed on each read. They take an override from ListItemStyle first, then the
 * grid style, then a theme colour chosen by focus. Identifier must stay set while setters run,
 * because Index reads through it and Destroy clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Style;
using AldeLin.ViewModelController;
using AldeLin.RFID;
using System;

namespace AldeLin.List
{
    public class ListItemRow : IRFIDListItemFilterData
    {
        /// <summary>
        /// Owned by the caller. Maps a row Index to the properties changed on that row, each listed
        /// once. Entries are only added here and never cleared.
        /// </summary>
        private Dictionary<int, List<ListItemRowProperty>> _Changes;

        /// <summary>
        /// Used for the quick edit boolean colour, and as the multi-select border when no result or
        /// lookup colour applies. It may be null, since the shortest constructor passes null.
        /// </summary>
        private MNColor _ExtraActionColor;

        private string _FirstLine;

        private string _SecondLine;

        private bool _Selected;

        private string imagePath;

        private ListItemStyle _Style;

        private QuickActionResult _QuickActionResult;

        private bool _IsUpdateInProgress;

        private bool _IsModified;

        private RFIDItemStatus _RFIDStatus;

        /// <summary>
        /// Signal strength. The constructor clamps it to at most -1.
        /// </summary>
        private int _RFIDRSSI;

        private bool _IsFocused;

        private bool _IsOpen;

        private string _QuickActionIconDisabled;

        private string _QuickActionIconNormal;

        private ShowIconType _ShowQuickAction;

        private bool _QuickEditBoolValue;

        /// <summary>
        /// Null means read state is not tracked for this row; UnreadStripColor then uses the page
        /// background.
        /// </summary>
        private bool? _IsRead;

        /// <summary>
        /// Reads through Identifier, so it throws once Destroy has cleared Identifier.
        /// StorePropertyChange depends on it.
        /// </summary>
        public int Index => this.Identifier.Index;

        /// <summary>
        /// Position among shown rows, or null. It drives the alternating background.
        /// </summary>
        public int? VisibleIndex => this.Identifier.VisibleIndex;

        /// <summary>
        /// Plain property, so changes to it are not recorded in the change dictionary.
        /// </summary>
        public bool IsVisible { get; set; }

        public string FirstLine
        {
            get
            {
                return _FirstLine;
            }
            set
            {
                // The equality check keeps an unchanged assignment out of the change dictionary.
                // Because the field starts as null, the constructor records FirstLine only when
                // firstLine is non-null.
                if (this._FirstLine == value)
                {
                    return;
                }
                _FirstLine = value;

                StorePropertyChange(ListItemRowProperty.FirstLine);
            }
        }

        public string SecondLine
        {
            get
            {
                return _SecondLine;
            }
            set
            {
                if (this._SecondLine == value)
                {
                    return;
                }

                this._SecondLine = value;

                StorePropertyChange(ListItemRowProperty.SecondLine);
            }
        }

        /// <summary>
        /// Assigned through SetTexts or the constructor, and both recompute GridVisibility from the
        /// grid texts.
        /// </summary>
        public string[,] Texts { get; private set; }

        /// <summary>
        /// Neither Texts nor GridVisibility is recorded as a change here, so a consumer that
        /// refreshes from the change dictionary does not learn of new texts.
        /// </summary>
        public void SetTexts(string[,] texts, string[,] listItemGridTexts)
        {
            Texts = texts;
            GridVisibility = CalculateGridVisibility(texts, listItemGridTexts);
        }

        /// <summary>
        /// Fixed at 3 rows by 2 columns, and true where the matching grid text cell is non-empty.
        /// </summary>
        public bool[,] GridVisibility { get; private set; }

        public string[,] CustomTextFormats { get; set; }

        public string ImagePath
        {
            get
            {
                return imagePath;
            }
        }

        public bool Selected
        {
            get
            {
                return this._Selected;
            }
            set
            {
                if (this._Selected == value)
                {
                    return;
                }

                this._Selected = value;

                StorePropertyChange(ListItemRowProperty.Selected);
            }
        }

        public IList<ListItemField> VisibleValues { get; private set; }

        public IList<ListItemField> Values { get; private set; }

        public ListItemGridStyle GridStyle { get; private set; }

        public IList<QuickActionMenuItem> QuickActionMenuItems { get; set; }

        public QuickActionResult QuickActionResult
        {
            get
            {
                return _QuickActionResult;
            }
            // There is no equality check, so every assignment records QuickActionResult, although
            // StorePropertyChange lists it only once per row.
            set
            {
                this._QuickActionResult = value;

                StorePropertyChange(ListItemRowProperty.QuickActionResult);
            }
        }

        public bool IsUpdateInProgress
        {
            get
            {
                return _IsUpdateInProgress;
            }
            set
            {
                this._IsUpdateInProgress = value;

                StorePropertyChange(ListItemRowProperty.IsUpdateInProgress);
            }
        }

        public bool IsModified
        {
            get
            {
                return _IsModified;
            }
            set
            {
                this._IsModified = value;

                StorePropertyChange(ListItemRowProperty.IsModified);
            }
        }

        public ListItemIdentifier Identifier { get; private set; }

        public bool IsLookup { get; private set; }

        public bool IsRFID { get; private set; }

        public RFIDItemStatus RFIDStatus
        {
            get
            {
                return this._RFIDStatus;
            }
            set
            {
                this._RFIDStatus = value;

                StorePropertyChange(ListItemRowProperty.RFIDStatus);
            }
        }

        public int RFIDRSSI
        {
            get
            {
                return _RFIDRSSI;
            }
            // Recorded under RFIDStatus, so a consumer refreshing on that entry also picks up the
            // new strength.
            set
            {
                _RFIDRSSI = value;
                StorePropertyChange(ListItemRowProperty.RFIDStatus);
            }
        }

        /// <summary>
        /// The signal strength is shown for RFID rows in every status except Expected.
        /// </summary>
        public bool IsRFIDRSSIValueVisible
        {
            get
            {
                return this.IsRFID && this._RFIDStatus != RFIDItemStatus.Expected;
            }
        }

        #region RFID Styles

        public bool IsRFIDNewSignVisible
        {
            get
            {
                return this.IsRFID && this._RFIDStatus == RFIDItemStatus.New;
            }
        }
        public bool IsRFIDFailedSignVisible
        {
            get
            {
                return this.IsRFID && this._RFIDStatus == RFIDItemStatus.Failed;
            }
        }
        #endregion

        /// <summary>
        /// Picks the focused variant while the row has focus. Both paths are set by the
        /// constructor.
        /// </summary>
        public string SelectedImgPath
        {
            get
            {
                if (!this.IsFocused)
                {
                    return this.SelectedImagePath;
                }
                else
                {
                    return this.FocusedSelectedImagePath;
                }
            }
        }

        public string SelectedImagePath { get; private set; }
        public string FocusedSelectedImagePath { get; private set; }
        public string ModifiedImagePath { get; private set; }

        public ListItemRow(ListItemIdentifier listItemId, Dictionary<int, List<ListItemRowProperty>> changes, string firstLine, string secondLine, string[,] texts, IList<ListItemField> visibleValues, IList<ListItemField> values, string imagePath, ListItemStyle style, ListItemGridStyle gridStyle, bool isFocused, bool isOpen, bool isModified, string quickActionIconNormal, string quickActionIconDisabled, IList<QuickActionMenuItem> quickActionMenuItems, QuickActionResult quickActionResult, bool isLookup, ShowIconType showQuickAction, QuickActionControlType quickActionControlType, bool isRFID, RFIDItemStatus rfidStatus, int rfidRSSI, bool? isRead, string selectedImagePath, string focusedSelectedImagePath, string modifiedImagePath, MNColor extraActionColor, string[,] listItemGridTexts)
        {
            // Must be set before any setter below runs, because StorePropertyChange reads Index
            // through Identifier and writes into _Changes.
            this.Identifier = listItemId;
            this._Changes = changes;

            // These setters record changes. A new row therefore already has entries for its
            // non-null lines, for ShowQuickAction when it is not the enum default, and for
            // QuickActionResult and RFIDStatus.
            this.FirstLine = firstLine;
            this.SecondLine = secondLine;
            this.Texts = texts;
            this.GridVisibility = CalculateGridVisibility(texts, listItemGridTexts);
            this.imagePath = imagePath;
            this.VisibleValues = visibleValues;
            this.Values = values;

            this._Style = style;

            this.GridStyle = gridStyle;

            // Written to the backing fields directly, so the initial open, focus and modified
            // state is not recorded as a change.
            this._IsOpen = isOpen;
            this._IsFocused = isFocused;
            this._IsModified = isModified;

            this._QuickActionIconNormal = quickActionIconNormal;
            this._QuickActionIconDisabled = quickActionIconDisabled;
            this.ShowQuickAction = showQuickAction;
            this.QuickActionControlType = quickActionControlType;

            this.QuickActionMenuItems = quickActionMenuItems;
            this.QuickActionResult = quickActionResult;

            this.IsLookup = isLookup;

            this.IsRFID = isRFID;
            this.RFIDStatus = rfidStatus;
            // Clamps the strength to at most -1: -60 stays -60, while 0 or any positive input
            // becomes -1.
            this.RFIDRSSI = Math.Min(-1, rfidRSSI);
            // Set on the field, so an initial read state is not recorded.
            this._IsRead = isRead;

            this.SelectedImagePath = selectedImagePath;
            this.FocusedSelectedImagePath = focusedSelectedImagePath;
            this.ModifiedImagePath = modifiedImagePath;

            this._ExtraActionColor = extraActionColor;
        }

        /// <summary>
        /// Variant without separate visible and full field value lists, which stay null. It also
        /// sets the initial quick edit boolean after the main constructor has run, without
        /// recording it.
        /// </summary>
        public ListItemRow(ListItemIdentifier listItemId, Dictionary<int, List<ListItemRowProperty>> changes, string firstLine, string secondLine, string[,] texts, string imagePath, ListItemStyle style, ListItemGridStyle gridStyle, bool isFocused, bool isOpen, bool isModified, string quickActionIconNormal, string quickActionIconDisabled, IList<QuickActionMenuItem> quickActionMenuItems, QuickActionResult quickActionResult, bool quickEditBoolValue, bool isLookup, ShowIconType showQuickAction, QuickActionControlType quickActionControlType, bool isRFID, RFIDItemStatus rfidStatus, int rfidRSSI, bool? isRead, string selectedImagePath, string focusedSelectedImagePath, string modifiedImagePath, MNColor extraActionColor, string[,] listItemGridTexts)
            : this(listItemId, changes, firstLine, secondLine, texts, null, null, imagePath, style, gridStyle, isFocused, isOpen, isModified, quickActionIconNormal, quickActionIconDisabled, quickActionMenuItems, quickActionResult, isLookup, showQuickAction, quickActionControlType, isRFID, rfidStatus, rfidRSSI, isRead, selectedImagePath, focusedSelectedImagePath, modifiedImagePath, extraActionColor, listItemGridTexts)
        {
            this._QuickEditBoolValue = quickEditBoolValue;
        }

        /// <summary>
        /// Non-RFID variant. The row gets Expected status, a strength of 0 that is stored as -1, no
        /// read tracking and a null extra action colour.
        /// </summary>
        public ListItemRow(ListItemIdentifier listItemId, Dictionary<int, List<ListItemRowProperty>> changes, string firstLine, string secondLine, string[,] texts, string imagePath, ListItemStyle style, ListItemGridStyle gridStyle, bool isFocused, bool isOpen, bool isModified, string quickActionIconNormal, string quickActionIconDisabled, IList<QuickActionMenuItem> quickActionMenuItems, QuickActionResult quickActionResult, bool quickEditBoolValue, bool isLookup, ShowIconType showQuickAction, QuickActionControlType quickActionControlType, string selectedImagePath, string focusedSelectedImagePath, string modifiedImagePath, string[,] listItemGridTexts)
            : this(listItemId, changes, firstLine, secondLine, texts, imagePath, style, gridStyle, isFocused, isOpen, isModified, quickActionIconNormal, quickActionIconDisabled, quickActionMenuItems, quickActionResult, quickEditBoolValue, isLookup, showQuickAction, quickActionControlType, false, RFIDItemStatus.Expected, 0, null, selectedImagePath, focusedSelectedImagePath, modifiedImagePath, null, listItemGridTexts)
        {

        }

        /// <summary>
        /// Stores the property change to the shared list of changes.
        /// </summary>
        /// <param name="changedProperty"></param>
        private void StorePropertyChange(ListItemRowProperty changedProperty)
        {
            // The first change on a row creates its list. Example: setting FirstLine, then
            // Selected, then FirstLine again on row 4 leaves _Changes[4] holding FirstLine and
            // Selected.
            List<ListItemRowProperty> propertyChanges;
            if (!_Changes.TryGetValue(this.Index, out propertyChanges))
            {
                propertyChanges = new List<ListItemRowProperty>();
                _Changes[this.Index] = propertyChanges;
            }
            else if (propertyChanges.Any(cp => cp == changedProperty))
            {
                return;
            }

            propertyChanges.Add(changedProperty);
        }

        public MNColor BackgroundColorFocused
        {
            get
            {
                // A new colour instance is built on every read.
                return new MNColor(MNColorType.HighlightBackground);
            }
        }
        public MNColor BackgroundColorNotFocused
        {
            get
            {
                // Even visible positions count as first rows. When VisibleIndex is null the
                // remainder is null, which does not equal 0. So 0 gives the page background, while
                // 1 and null give the alternating colour.
                int? index = this.VisibleIndex % 2;
                return GetBackgroundColorNotFocused(index == 0);
            }
        }

        public MNColor GetBackgroundColorNotFocused(bool first)
        {
            // A style background overrides alternation for even and odd rows alike.
            if (this._Style != null)
            {
                if (this._Style.BackgroundColor != null)
                {
                    return this._Style.BackgroundColor;
                }
            }
            if (!first)
            {
                return GetAlternatingColor();
            }
            else
            {
                return MNColor.PAGE_BACKGROUND;
            }
        }

        public MNColor GetAlternatingColor()
        {
            // The grid style's alternating colour wins over the fixed fallback below.
            if (GridStyle != null)
            {
                if (GridStyle.AlternatingColor != null)
                {
                    return GridStyle.AlternatingColor;
                }
            }
            return MNColor.Parse("F5F5F5");
        }

        public MNColor BackgroundColor
        {
            get
            {
                // Focus takes precedence over both the style background and alternation.
                if (this.IsFocused)
                {
                    return this.BackgroundColorFocused;
                }
                else
                {
                    return this.BackgroundColorNotFocused;
                }
            }
        }

        public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                if (this._IsFocused == value)
                {
                    return;
                }

                // Only IsFocused is recorded. The colours and selected image path that derive from
                // focus are not listed separately.
                this._IsFocused = value;
                StorePropertyChange(ListItemRowProperty.IsFocused);
            }
        }

        public MNColor FirstLineColor
        {
            get
            {
                // A style first line colour applies whether or not the row is focused. Otherwise
                // the theme colour depends on focus.
                if (!this.IsFocused)
                {
                    return FirstLineColorNotFocused;
                }
                else
                {
                    return FirstLineColorFocused;
                }
            }
        }
        public MNColor FirstLineColorNotFocused
        {
            get
            {
                if (this._Style != null)
                {
                    if (this._Style.FirstLineColor != null)
                    {
                        return this._Style.FirstLineColor;
                    }
                }
                return new MNColor(MNColorType.FirstLine);
            }
        }
        public MNColor FirstLineColorFocused
        {
            get
            {
                if (this._Style != null)
                {
                    if (this._Style.FirstLineColor != null)
                    {
                        return this._Style.FirstLineColor;
                    }
                }
                return new MNColor(MNColorType.HighlightForeground);
            }
        }

        public MNColor SecondLineColor
        {
            get
            {
                if (!this.IsFocused)
                {
                    return SecondLineColorNotFocused;
                }
                else
                {
                    return SecondLineColorFocused;
                }
            }
        }

        public MNColor SecondLineColorNotFocused
        {
            get
            {
                if (this._Style != null)
                {
                    if (this._Style.SecondLineColor != null)
                    {
                        return this._Style.SecondLineColor;
                    }
                }
                // The unfocused fallback is the Black colour type, unlike the FirstLine type used
                // for the first line.
                return new MNColor(MNColorType.Black);
            }
        }

        public MNColor SecondLineColorFocused
        {
            get
            {
                if (this._Style != null)
                {
                    if (this._Style.SecondLineColor != null)
                    {
                        return this._Style.SecondLineColor;
                    }
                }
                return new MNColor(MNColorType.HighlightForeground);
            }
        }

        public MNColor GetGridTextColor(int rowIndex, int colIndex)
        {
            // Uses the row's current focus state.
            return GetGridTextColor(rowIndex, colIndex, this.IsFocused);
        }

        public MNColor GetGridTextColor(int rowIndex, int colIndex, bool isFocused)
        {
            // Order of choice: a non-null per-cell style colour; without a GridTextColors array,
            // the style's first and second line colours for cells [0,0] and [1,0]; then the
            // highlight colour when focused, or else the grid style's font colour for the cell.
            // Example: for cell [1,0], a style with no grid colours but with SecondLineColor set
            // returns that colour even when focused.
            if (this._Style != null)
            {
                if (this._Style.GridTextColors != null)
                {
                    // A null cell in the array falls through to the focus and grid style choice,
                    // not to the line colours.
                    if (this._Style.GridTextColors[rowIndex, colIndex] != null)
                    {
                        return this._Style.GridTextColors[rowIndex, colIndex];
                    }
                }
                else
                {
                    if (rowIndex == 0 && colIndex == 0 && this._Style.FirstLineColor != null)
                    {
                        return this._Style.FirstLineColor;
                    }
                    if (rowIndex == 1 && colIndex == 0 && this._Style.SecondLineColor != null)
                    {
                        return this._Style.SecondLineColor;
                    }
                }
            }

            if (isFocused)
            {
                return new MNColor(MNColorType.HighlightForeground);
            }
            else
            {
                // GridStyle and its FontStyles must cover rowIndex and colIndex here, or the
                // lookup throws.
                return this.GridStyle.FontStyles[rowIndex, colIndex].TextColor;
            }
        }

        public MNColor BorderColor
        {
            get
            {
                // A closed row's border matches its background, so no separate edge shows. An open
                // row gets the highlight background.
                if (!this._IsOpen)
                {
                    return this.BackgroundColor;
                }
                else
                {
                    return new MNColor(MNColorType.HighlightBackground);
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                return _IsOpen;
            }
            set
            {
                // There is no equality check, so each assignment records IsOpen.
                this._IsOpen = value;
                StorePropertyChange(ListItemRowProperty.IsOpen);
            }
        }

        /// <summary>
        /// The value of the icon associated with the list item's style, or null if not available.
        /// </summary>
        public string Icon
        {
            get
            {
                if (this._Style != null)
                {
                    // An empty path counts as no icon, which makes HasIcon false.
                    if (!string.IsNullOrEmpty(this._Style.IconPath))
                    {
                        return this._Style.IconPath;
                    }
                }
                return null;
            }
        }

        public bool HasIcon
        {
            get
            {
                return this.Icon != null;
            }
        }

        public bool HasCacheableImage
        {
            get
            {
                // Only the image path passed to the constructor counts here; the style icon is
                // separate.
                return !string.IsNullOrEmpty(this.imagePath);
            }
        }

        public string QuickActionIcon
        {
            get
            {

                // Only these two modes yield an icon. Any other ShowIconType yields null, which
                // makes HasQuickAction false.
                if (this.ShowQuickAction == ShowIconType.ShowIconOrPlace)
                {
                    return this._QuickActionIconNormal;
                }
                else if (this.ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
                {
                    return this._QuickActionIconDisabled;
                }
                return null;
            }
        }

        public void SetQuickActionIcons(string normal, string disabled)
        {
            // Only a new normal icon records HasQuickAction. A new disabled icon is stored without
            // any recorded change.
            if (this._QuickActionIconNormal != normal)
            {
                this._QuickActionIconNormal = normal;
                StorePropertyChange(ListItemRowProperty.HasQuickAction);
            }

            if (this._QuickActionIconDisabled != disabled)
            {
                this._QuickActionIconDisabled = disabled;
            }
        }

        public bool HasQuickAction
        {
            get
            {
                return !string.IsNullOrEmpty(this.QuickActionIcon);
            }
        }

        public ShowIconType ShowQuickAction
        {
            get
            {
                return this._ShowQuickAction;
            }
            // Settable only within the assembly, and recorded only when the mode actually changes.
            internal set
            {
                if (this._ShowQuickAction == value)
                {
                    return;
                }

                this._ShowQuickAction = value;
                this.StorePropertyChange(ListItemRowProperty.ShowQuickAction);
            }
        }

        public bool IsQuickActionEnabled
        {
            get
            {
                if (this.ShowQuickAction == ShowIconType.ShowIconOrPlace)
                {
                    return true;
                }
                else if (this.ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
                {
                    // In this mode HasQuickAction needs a non-empty disabled icon. The action is
                    // therefore enabled only when that icon equals the normal one and the row is
                    // not a one-boolean action. Example: normal and disabled both "x" gives true,
                    // while disabled "y" gives false.
                    return !this.OneBoolQuickAction && this.HasQuickAction && (this._QuickActionIconDisabled == null || this._QuickActionIconNormal == this._QuickActionIconDisabled);
                }

                return false;
            }
        }

        public MNColor QuickEditBoolColor
        {
            get
            {
                // The disabled mode greys the boolean control. Otherwise the extra action colour
                // is used, and it may be null.
                if (this.ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
                {
                    return MNColor.CARD_DISABLED_CAPTION;
                }
                return this._ExtraActionColor;
            }
        }

        /// <summary>
        /// Frame color to  be used in MultiSelect mode, in order to distint selected from un-selected items. 
        /// If no preferences, defaults are used later on..
        /// </summary>
        public MNColor MultiSelectBorderColor
        {
            get
            {
                // Quick action results and lookups get a colour type. Any other row returns the
                // extra action colour as is.
                var mc = CalculateMultiSelectBorderColor();
                if (mc == null)
                {
                    return _ExtraActionColor;
                }
                return new MNColor(mc.Value);
            }
        }

        /// <summary>
        /// Background color to  be used in MultiSelect mode, in order to distint selected from un-selected items. 
        /// </summary>
        public MNColor MultiSelectBackgroundColor
        {
            get
            {
                return new MNColor(CalculateMultiSelectBackgroundColor());
            }
        }

        /// <summary>
        /// Color of RFID New indicator
        /// </summary>
        public MNColor RFIDNewIndicatorColor
        {
            get
            {
                return new MNColor(this.IsFocused ? MNColorType.CardMandatoryCaptionLight : MNColorType.HighlightForeground);
            }
        }

        private MNColorType? CalculateMultiSelectBorderColor()
        {
            var quickActionResult = this.QuickActionResult;
            // Any result other than None and Executed takes the mandatory caption colour.
            if (quickActionResult != QuickActionResult.None)
            {
                return quickActionResult == QuickActionResult.Executed ? MNColorType.CardValidatedCaption : MNColorType.CardMandatoryCaption;
            }
            else if (this.IsLookup)
            {
                // NOTE: List items will animate on selection, so we need to apply a transparent border to
                // our lookups before selecting them to avoid animation issues.
                return MNColorType.Transparent;
            }
            // Null tells MultiSelectBorderColor to fall back to the extra action colour.
            return null;
        }

        private MNColorType CalculateMultiSelectBackgroundColor()
        {
            var quickActionResult = this.QuickActionResult;
            if (quickActionResult != QuickActionResult.None)
            {
                return quickActionResult == QuickActionResult.Executed ? MNColorType.CardValidatedCaptionLight : MNColorType.CardMandatoryCaptionLight;
            }
            else
            {
                // Without a quick action result the background stays transparent.
                return MNColorType.Transparent;
            }
        }

        public bool OneBoolQuickAction
        {
            get
            {
                // QuickActionMenuItems must be non-null in these two modes, since Count is read.
                if (this._ShowQuickAction == ShowIconType.ShowIconOrPlace || this._ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
                {
                    // A single menu item whose field is boolean makes this a one-boolean quick
                    // action. Zero items or several items return false.
                    if (this.QuickActionMenuItems.Count == 1)
                    {
                        return this.QuickActionMenuItems[0].Field.IsBoolean;
                    }
                }

                return false;
            }
        }

        public bool QuickEditBoolValue
        {
            get
            {
                return this._QuickEditBoolValue;
            }
            set
            {
                // Changes to this value are not recorded in the change dictionary.
                if (this._QuickEditBoolValue == value)
                {
                    return;
                }

                this._QuickEditBoolValue = value;
            }
        }

        public bool ShowQuickActionPlace
        {
            get
            {
                // True in either icon mode when there is no icon to show and no single boolean
                // action.
                return (this._ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace && !this.HasQuickAction && !this.OneBoolQuickAction) || (this._ShowQuickAction == ShowIconType.ShowIconOrPlace && !this.HasQuickAction && !this.OneBoolQuickAction);
            }
        }

        public QuickActionControlType QuickActionControlType { get; private set; }

        public bool? IsRead
        {
            get
            {
                return _IsRead;
            }
            internal set
            {
                // Recorded only on a real change. Null and false count as distinct values.
                if (_IsRead == value)
                {
                    return;
                }

                _IsRead = value;
                StorePropertyChange(ListItemRowProperty.IsRead);
            }
        }

        public MNColor UnreadStripColor
        {
            get
            {
                // For untracked rows the strip blends into the page.
                if (!_IsRead.HasValue)
                {
                    return MNColor.PAGE_BACKGROUND;
                }
                else
                {
                    if (_IsRead.Value)
                    {
                        // A read row's strip takes the row background, so it looks like part of
                        // the row.
                        return BackgroundColor;
                    }
                    else
                    {
                        // An unread row gets the light mandatory colour when focused and the
                        // highlight foreground otherwise.
                        return new MNColor(this.IsFocused && !_IsRead.Value ? MNColorType.CardMandatoryCaptionLight : MNColorType.HighlightForeground);
                    }
                }
            }
        }

        private bool[,] CalculateGridVisibility(string[,] texts, string[,] listItemGridTexts)
        {
            // The result is always 3 by 2. So texts may not exceed that size, and
            // listItemGridTexts must be at least as large as texts, or indexing throws.
            bool[,] gridVisibility = new bool[3, 2];

            // Without grid texts, only the first column of rows 0 and 1 shows, which holds the
            // first and second line.
            if (texts == null)
            {
                gridVisibility[0, 0] = true;
                gridVisibility[1, 0] = true;
            }
            else
            {
                // Visibility comes from listItemGridTexts; texts only supplies the dimensions.
                for (int row = 0; row < texts.GetLength(0); row++)
                {
                    bool? first = null;
                    for (int col = 0; col < texts.GetLength(1); col++)
                    {
                        // The first column's visibility is held in first and written together with
                        // the next column. A single-column grid writes it immediately. Example: a
                        // grid text row of "Name" and "" gives true and false.
                        if (first == null)
                        {
                            first = true;
                            if (string.IsNullOrEmpty(listItemGridTexts[row, col]))
                            {
                                first = false;
                            }
                            if (texts.GetLength(1) == 1)
                            {
                                gridVisibility[row, col] = first.Value;
                            }
                        }
                        else
                        {
                            bool second = true;
                            if (string.IsNullOrEmpty(listItemGridTexts[row, col]))
                            {
                                second = false;
                            }
                            gridVisibility[row, col - 1] = first.Value;
                            gridVisibility[row, col] = second;
                        }
                    }
                }
            }

            return gridVisibility;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // Debug text. It reads Index, so it throws after Destroy.
            stringBuilder.AppendFormat("Index = {0}, VIndex = {1}, Selected = {2}, IsModified = {3}", this.Index, this.VisibleIndex, this.Selected, this.IsModified);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat(" Identifier: {0}", this.Identifier);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat(" First line = {0}", FirstLine);
            return stringBuilder.ToString();
        }

        public void Destroy()
        {
            // Marks the row as destroyed. Afterwards Index and VisibleIndex throw, as does any
            // setter that records a change.
            this.Identifier = null;
        }

        public bool IsDestroyed
        {
            get
            {
                return this.Identifier == null;
            }
        }
    }
}
