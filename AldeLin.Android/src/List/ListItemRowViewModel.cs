/*
 * Wraps a ListItemRow as a bindable MVVM Light view model for one list cell. It exposes the row's
 * 3x2 grid of texts, visibility flags and colors, plus icon, quick-action, RFID and unread state,
 * mostly by reading through to the row on each get. Only VisibleIndex is copied when the row is
 * set; ColumnNumber, ListItemType and CellSeparator live here. Change notification takes two
 * paths. OnPropertyChanged turns one row change into the names of the properties that depend on
 * it, while ReplaceRow builds a temporary view model for a new row, diffs it against the current
 * values, swaps the row in and raises only the names that differ.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.RFID;

namespace AldeLin.List
{
    /// <summary>
    /// Most getters read Row directly, so their values follow the row without copying. The
    /// exceptions are VisibleIndex, which is copied in SetRow, and the locally held ColumnNumber,
    /// ListItemType and CellSeparator.
    /// </summary>
    public class ListItemRowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only through SetRow, from the constructor or ReplaceRow, and set to null by Destroy;
        /// every read-through getter below dereferences it.
        /// </summary>
        public ListItemRow Row { get; private set; }

        public int Index
        {
            get { return Row.Index; }
        }

        /// <summary>
        /// A snapshot of row.VisibleIndex taken in SetRow, so later changes to the row's index are
        /// seen only after ReplaceRow. Together with ColumnNumber it drives the alternating
        /// background stripe.
        /// </summary>
        public int VisibleIndex { get; private set; }

        /// <summary>
        /// Alias of TopLeftText, so it is empty whenever the top-left cell is hidden.
        /// </summary>
        public string FirstLine
        {
            get { return TopLeftText; }
        }

        /// <summary>
        /// Alias of MiddleLeftText, with the same hidden-cell rule.
        /// </summary>
        public string SecondLine
        {
            get { return MiddleLeftText; }
        }

        public bool IsTopLeftCellVisible
        {
            get { return Row.GridVisibility[0, 0]; }
        }

        public bool IsMiddleLeftCellVisible
        {
            get { return Row.GridVisibility[1, 0]; }
        }

        public bool IsBottomLeftCellVisible
        {
            get { return Row.GridVisibility[2, 0]; }
        }

        public bool IsTopRightCellVisible
        {
            get { return Row.GridVisibility[0, 1]; }
        }

        public bool IsMiddleRightCellVisible
        {
            get { return Row.GridVisibility[1, 1]; }
        }

        public bool IsBottomRightCellVisible
        {
            get { return Row.GridVisibility[2, 1]; }
        }

        /// <summary>
        /// Texts is read only for visible cells; a hidden cell yields an empty string whatever
        /// Texts holds.
        /// </summary>
        public string TopLeftText
        {
            get { return IsTopLeftCellVisible ? Row.Texts[0, 0] : ""; }
        }

        public string MiddleLeftText
        {
            get { return IsMiddleLeftCellVisible ? Row.Texts[1, 0] : ""; }
        }

        public string BottomLeftText
        {
            get { return IsBottomLeftCellVisible ? Row.Texts[2, 0] : ""; }
        }

        

        public string TopRightText
        {
            get { return IsTopRightCellVisible ? Row.Texts[0, 1] : "";  }
        }

        public string MiddleRightText
        {
            get { return IsMiddleRightCellVisible ? Row.Texts[1, 1] : "";  }
        }

        public string BottomRightText
        {
            get { return IsBottomRightCellVisible ? Row.Texts[2, 1] : "";  }
        }

        /// <summary>
        /// A line counts as empty only when both of its cells are hidden. Text content is not
        /// checked, so a visible cell with empty text still makes the line non-empty.
        /// </summary>
        public bool IsFirstLineEmpty
        {
            get { return !(IsTopLeftCellVisible || IsTopRightCellVisible); }
        }

        public bool IsSecondLineEmpty
        {
            get { return !(IsMiddleLeftCellVisible || IsMiddleRightCellVisible); }
        }

        public bool IsThirdLineEmpty
        {
            get { return !(IsBottomLeftCellVisible || IsBottomRightCellVisible); }
        }

        public string ImagePath
        {
            get { return Row.ImagePath; }
        }

        public bool Selected
        {
            get { return Row.Selected; }
        }

        public IList<QuickActionMenuItem> QuickActionMenuItems
        {
            get { return Row.QuickActionMenuItems; }
        }

        public QuickActionResult QuickActionResult
        {
            get { return Row.QuickActionResult; }
        }

        public bool IsUpdateInProgress
        {
            get { return Row.IsUpdateInProgress; }
        }

        public bool IsModified
        {
            get { return Row.IsModified; }
        }

        /// <summary>
        /// A focused row, or a view model with no column count, uses the row's own background.
        /// Otherwise the color alternates per visual grid line: VisibleIndex / ColumnNumber gives
        /// the line and % 2 picks even or odd. With ColumnNumber 3, index 4 gives 4/3=1, which is
        /// odd, so false is passed; index 7 gives 2, which is even, so true is passed. A
        /// ColumnNumber of 0 makes the division throw.
        /// </summary>
        public MNColor BackgroundColor
        {
            get
            {
                if (IsFocused || ColumnNumber == null)
                {
                    return Row.BackgroundColor;
                }
                else
                {
                    return Row.GetBackgroundColorNotFocused(VisibleIndex / ColumnNumber.GetValueOrDefault() % 2 == 0);
                }
            }
        }
        
        /// <summary>
        /// The test here is IsOpen, not IsFocused. When the row is closed and a column count is
        /// set, the border takes the same striped not-focused background color, so it blends into
        /// the fill.
        /// </summary>
        public MNColor BorderColor
        {
            get
            {
                if (IsOpen || ColumnNumber == null)
                {
                    return Row.BorderColor;
                }
                else
                {
                    return Row.GetBackgroundColorNotFocused(VisibleIndex / ColumnNumber.GetValueOrDefault() % 2 == 0);
                }
            }
        }

        public bool IsFocused
        {
            get { return Row.IsFocused; }
        }
        
        /// <summary>
        /// Gives the same value as TopLeftColor; both exist so either name can be bound.
        /// </summary>
        public MNColor FirstLineColor
        {
            get { return GetColorForCell(IsTopLeftCellVisible, () => Row.GetGridTextColor(0, 0)); }
        }

        public MNColor SecondLineColor
        {
            get { return GetColorForCell(IsMiddleLeftCellVisible, () => Row.GetGridTextColor(1, 0)); }
        }

        public MNColor TopLeftColor
        {
            get { return GetColorForCell(IsTopLeftCellVisible, () => Row.GetGridTextColor(0, 0)); }
        }

        public MNColor MiddleLeftColor
        {
            get { return GetColorForCell(IsMiddleLeftCellVisible, () => Row.GetGridTextColor(1, 0)); }
        }

        public MNColor BottomLeftColor
        {
            get { return GetColorForCell(IsBottomLeftCellVisible, () => Row.GetGridTextColor(2, 0)); }
        }

        public MNColor TopRightColor
        {
            get { return GetColorForCell(IsTopRightCellVisible, () => Row.GetGridTextColor(0, 1)); }
        }

        public MNColor MiddleRightColor
        {
            get { return GetColorForCell(IsMiddleRightCellVisible, () => Row.GetGridTextColor(1, 1)); }
        }
        
        public MNColor BottomRightColor
        {
            get { return GetColorForCell(IsBottomRightCellVisible, () => Row.GetGridTextColor(2, 1)); }
        }

        public bool IsOpen
        {
            get { return Row.IsOpen; }
        }
        
        public string Icon
        {
            get { return Row.Icon; }
        }

        public bool HasIcon
        {
            get { return Row.HasIcon; }
        }

        public bool HasCacheableImage
        {
            get { return Row.HasCacheableImage; }
        }

        public string QuickActionIcon
        {
            get { return Row.QuickActionIcon; }
        }

        public bool HasQuickAction
        {
            get { return Row.HasQuickAction; }
        }

        public bool IsQuickActionEnabled
        {
            get { return Row.IsQuickActionEnabled; }
        }

        public MNColor MultiSelectBorderColor
        {
            get { return Row.MultiSelectBorderColor; }
        }

        public MNColor MultiSelectBackgroundColor
        {
            get { return Row.MultiSelectBackgroundColor; }
        }

        public bool OneBoolQuickAction
        {
            get { return Row.OneBoolQuickAction; }
        }

        public bool QuickEditBoolValue
        {
            get { return Row.QuickEditBoolValue; }
        }

        /// <summary>
        /// True only when the row's ShowQuickAction is ShowIconOrPlace, meaning the quick-action
        /// slot keeps its space.
        /// </summary>
        public bool HoldPlaceForQuickAE
        {
            get
            {
                return Row.ShowQuickAction == ShowIconType.ShowIconOrPlace;
            }
        }

        public MNColor QuickEditBoolColor
        {
            get { return Row.QuickEditBoolColor; }
        }

        public RFIDItemStatus RFIDStatus
        {
            get { return Row.RFIDStatus; }
        }

        public bool IsRFIDRSSIValueVisible
        {
            get { return Row.IsRFIDRSSIValueVisible; }
        }

        public bool IsRFIDNewSignVisible
        {
            get { return Row.IsRFIDNewSignVisible; }
        }

        public bool IsRFIDFailedSignVisible
        {
            get { return Row.IsRFIDFailedSignVisible; }
        }

        public int RFIDRSSI
        {
            get { return Row.RFIDRSSI; }
        }
        
        
        /// <summary>
        /// Null means no striping: BackgroundColor and BorderColor then fall back to the row's own
        /// colors.
        /// </summary>
        private int? _ColumnNumber;

        public int? ColumnNumber
        {
            get { return _ColumnNumber; }
            // The value is stored and notified even when it is unchanged, and the two colors that
            // divide by it are re-raised with it.
            set
            {
                _ColumnNumber = value; 
                RaisePropertyChanged(() => ColumnNumber);
                // The property names are taken from ListItemRowProperty.ToString(), so those enum
                // member names must match the property names here exactly.
                RaisePropertyChanged(ListItemRowProperty.BackgroundColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.BorderColor.ToString());
            }
        }
        
        public MNColor RFIDNewIndicatorColor
        {
            get { return Row.RFIDNewIndicatorColor; }
        }
        
        /// <summary>
        /// A plain auto-property with no change notification; this class never reads it.
        /// </summary>
        public ListItemType ListItemType { get; set; }

        public int CellSeparator { get; set; }
        
        /// <summary>
        /// True whenever Row.IsRead holds any value, read or unread; only null hides the unread
        /// strip.
        /// </summary>
        public bool IsUnreadVisible
        {
            get { return Row.IsRead != null; }
        }
        
        public MNColor UnreadStripColor
        {
            get { return Row.UnreadStripColor; }
        }

        public string SelectedImagePath
        {
            get { return Row.SelectedImgPath; }
        }

        public string ModifiedImagePath
        {
            get { return Row.ModifiedImagePath; }
        }
        
        /// <summary>
        /// The row must be non-null and must have a VisibleIndex, because SetRow reads .Value,
        /// which throws on an empty nullable.
        /// </summary>
        public ListItemRowViewModel(ListItemRow row)
        {
            SetRow(row);
        }

        private void SetRow(ListItemRow row)
        {
            Row = row;
            VisibleIndex = row.VisibleIndex.Value;
        }

        /// <summary>
        /// The color is passed as a delegate so that the row's color lookup runs only for visible
        /// cells; hidden cells get black without calling it.
        /// </summary>
        private MNColor GetColorForCell(bool isAvailable, Func<MNColor> getColorForCell)
        {
            if (isAvailable)
            {
                return getColorForCell();
            }

            return MNColor.BLACK;
        }
        
        /// <summary>
        /// Depends only on focus, which is why the IsFocused branch of OnPropertyChanged re-raises
        /// it.
        /// </summary>
        public MNColor CheckBoxBorderColor
        {
            get { return IsFocused ? MNColor.PAGE_BACKGROUND : MNColor.EXTRA_ACTION_COLOR; }
        }

        /// <summary>
        /// Maps a single row-level change to the bound names that depend on it. The IsFocused,
        /// MultiSelect, BackgroundImage and QuickActionBool branches return early and raise only
        /// their listed names. The IsRead branch and the OneBoolQuickAction/QuickEditBoolValue
        /// branch fall through, so the change's own name is raised as well. For example, an IsRead
        /// change raises UnreadStripColor and then "IsRead".
        /// </summary>
        public void OnPropertyChanged(ListItemRowProperty change)
        {
            if (change == ListItemRowProperty.IsRead)
            {
                RaisePropertyChanged(() => UnreadStripColor);
            }
            
            // Focus feeds the background, all text colors, the checkbox border, the multi-select
            // colors, the unread strip and the selected image. The early return means the name
            // "IsFocused" itself is not raised from this path.
            if (change == ListItemRowProperty.IsFocused)
            {
                RaisePropertyChanged(ListItemRowProperty.BackgroundColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.BorderColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.FirstLineColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.SecondLineColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.TopLeftColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.MiddleLeftColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.BottomLeftColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.TopRightColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.MiddleRightColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.BottomRightColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.Selected.ToString());
                RaisePropertyChanged(() => CheckBoxBorderColor);
                RaisePropertyChanged(() => MultiSelectBorderColor);
                RaisePropertyChanged(() => MultiSelectBackgroundColor);
                RaisePropertyChanged(() => UnreadStripColor);
                RaisePropertyChanged(() => SelectedImagePath);
                return;
            }
            else if (change == ListItemRowProperty.MultiSelect)
            {
                RaisePropertyChanged(() => MultiSelectBorderColor);
                RaisePropertyChanged(() => MultiSelectBackgroundColor);
                return;
            }
            else if (change == ListItemRowProperty.BackgroundImage)
            {
                RaisePropertyChanged(ListItemRowProperty.BackgroundColor.ToString());
                RaisePropertyChanged(ListItemRowProperty.BorderColor.ToString());
                return;
            }
            else if (change == ListItemRowProperty.QuickActionBool)
            {
                RaisePropertyChanged(ListItemRowProperty.OneBoolQuickAction.ToString());
                RaisePropertyChanged(ListItemRowProperty.QuickEditBoolValue.ToString());
                RaisePropertyChanged(ListItemRowProperty.ShowQuickAction.ToString());
                RaisePropertyChanged(() => HoldPlaceForQuickAE);
                RaisePropertyChanged(() => IsQuickActionEnabled);
                RaisePropertyChanged(() => QuickEditBoolColor);
                return;
            }
            else if (change == ListItemRowProperty.OneBoolQuickAction ||
                     change == ListItemRowProperty.QuickEditBoolValue)
            {
                RaisePropertyChanged(() => HoldPlaceForQuickAE);
                RaisePropertyChanged(() => QuickEditBoolColor);
            }

            // The default case raises the enum member's name, which relies on it matching a
            // property of this class.
            RaisePropertyChanged(change.ToString());
        }

        /// <summary>
        /// Builds one MNThickness per grid cell, with the same [line, column] indexing as the
        /// texts. A left cell gets the padding in its third argument only when the right cell on
        /// the same line is visible. Lines below the first get it in their second argument unless
        /// every line above is empty. With padding 8, an empty first line and a visible
        /// middle-right cell, [1,0] becomes (0,0,8,0); the third line's emptiness is never
        /// consulted.
        /// </summary>
        public MNThickness[,] GetPaddingsForListItemGrid(int padding)
        {
            var paddings = new MNThickness[3, 2];
            
            paddings[0, 0] = new MNThickness(0, 0, IsTopRightCellVisible ? padding : 0, 0);
            paddings[0, 1] = new MNThickness(0, 0, 0, 0);
            paddings[1, 0] = new MNThickness(0, IsFirstLineEmpty ? 0 : padding, IsMiddleRightCellVisible ? padding : 0, 0);
            paddings[1, 1] = new MNThickness(0, IsFirstLineEmpty ? 0 : padding, 0, 0);
            paddings[2, 0] = new MNThickness(0, IsFirstLineEmpty && IsSecondLineEmpty ? 0 : padding, IsBottomRightCellVisible ? padding : 0, 0);
            paddings[2, 1] = new MNThickness(0, IsFirstLineEmpty && IsSecondLineEmpty ? 0 : padding, 0, 0);
            
            return paddings;
        }

        /// <summary>
        /// A virtual factory so a subclass can build its own type for the ReplaceRow comparison,
        /// which then reads that subclass's getters.
        /// </summary>
        protected virtual ListItemRowViewModel Create(ListItemRow row)
        {
            return new ListItemRowViewModel(row);
        }

        /// <summary>
        /// The order matters. The diff must be collected before SetRow, because the getters read
        /// Row and the old values are gone once it is replaced. The temporary view model never gets
        /// a ColumnNumber, so when this instance has one, the ColumnNumber, BackgroundColor and
        /// BorderColor names are always raised, and BackgroundColor can appear twice.
        /// </summary>
        public void ReplaceRow(ListItemRow row)
        {
            var newListRowVM = Create(row);
            var replacedParams = CollectRaisePropertyChangedNamesForReplace(newListRowVM);
            
            SetRow(row);
            foreach (var s in replacedParams)
            {
                RaisePropertyChanged(s);
            }
        }

        /// <summary>
        /// Compares each listed property between this instance, still on the old row, and newVm
        /// with !=, which compares strings by value. Names are string literals, so renaming a
        /// property needs a matching change here. Properties that are not compared here, such as
        /// SelectedImagePath or ModifiedImagePath, are not announced by ReplaceRow; a subclass can
        /// override to add names.
        /// </summary>
        protected virtual List<string> CollectRaisePropertyChangedNamesForReplace(ListItemRowViewModel newVm)
        {
            var list = new List<string>();

            if (IsTopLeftCellVisible != newVm.IsTopLeftCellVisible)
            {
                list.Add("IsTopLeftCellVisible");
            }
            
            if (IsMiddleLeftCellVisible != newVm.IsMiddleLeftCellVisible)
            {
                list.Add("IsMiddleLeftCellVisible");
            }
            
            if (IsBottomLeftCellVisible != newVm.IsBottomLeftCellVisible)
            {
                list.Add("IsBottomLeftCellVisible");
            }
            
            if (IsTopRightCellVisible != newVm.IsTopRightCellVisible)
            {
                list.Add("IsTopRightCellVisible");
            }
            
            if (IsMiddleRightCellVisible != newVm.IsMiddleRightCellVisible)
            {
                list.Add("IsMiddleRightCellVisible");
            }
            
            if (IsBottomRightCellVisible != newVm.IsBottomRightCellVisible)
            {
                list.Add("IsBottomRightCellVisible");
            }
            
            if (FirstLine != newVm.FirstLine)
            {
                list.Add("FirstLine");
            }
            
            if (SecondLine != newVm.SecondLine)
            {
                list.Add("SecondLine");
            }
            
            if (TopLeftText != newVm.TopLeftText)
            {
                list.Add("TopLeftText");
            }
            
            if (MiddleLeftText != newVm.MiddleLeftText)
            {
                list.Add("MiddleLeftText");
            }
            
            if (BottomLeftText != newVm.BottomLeftText)
            {
                list.Add("BottomLeftText");
            }
            
            if (TopRightText != newVm.TopRightText)
            {
                list.Add("TopRightText");
            }
            
            if (MiddleRightText != newVm.MiddleRightText)
            {
                list.Add("MiddleRightText");
            }
            
            if (BottomRightText != newVm.BottomRightText)
            {
                list.Add("BottomRightText");
            }
            
            if (IsFirstLineEmpty != newVm.IsFirstLineEmpty)
            {
                list.Add("IsFirstLineEmpty");
            }
            
            if (IsSecondLineEmpty != newVm.IsSecondLineEmpty)
            {
                list.Add("IsSecondLineEmpty");
            }
            
            if (IsThirdLineEmpty != newVm.IsThirdLineEmpty)
            {
                list.Add("IsThirdLineEmpty");
            }
            
            if (ImagePath != newVm.ImagePath)
            {
                list.Add("ImagePath");
            }
            
            if (Selected != newVm.Selected)
            {
                list.Add("Selected");
            }
            
            if (IsUpdateInProgress != newVm.IsUpdateInProgress)
            {
                list.Add("IsUpdateInProgress");
            }
            
            if (IsModified != newVm.IsModified)
            {
                list.Add("IsModified");
            }
            
            // newVm has no ColumnNumber, so its value comes from the row's own background, while
            // this side may be striped.
            if (BackgroundColor != newVm.BackgroundColor)
            {
                list.Add("BackgroundColor");
            }
            
            if (BorderColor != newVm.BorderColor)
            {
                list.Add("BorderColor");
            }
            
            if (IsFocused != newVm.IsFocused)
            {
                list.Add("IsFocused");
            }
            
            if (FirstLineColor != newVm.FirstLineColor)
            {
                list.Add("FirstLineColor");
            }
            
            if (SecondLineColor != newVm.SecondLineColor)
            {
                list.Add("SecondLineColor");
            }
            
            if (TopLeftColor != newVm.TopLeftColor)
            {
                list.Add("TopLeftColor");
            }
            
            if (MiddleLeftColor != newVm.MiddleLeftColor)
            {
                list.Add("MiddleLeftColor");
            }
            
            if (BottomLeftColor != newVm.BottomLeftColor)
            {
                list.Add("BottomLeftColor");
            }
            
            if (TopRightColor != newVm.TopRightColor)
            {
                list.Add("TopRightColor");
            }
            
            if (MiddleRightColor != newVm.MiddleRightColor)
            {
                list.Add("MiddleRightColor");
            }
            
            if (BottomRightColor != newVm.BottomRightColor)
            {
                list.Add("BottomRightColor");
            }
            
            if (IsOpen != newVm.IsOpen)
            {
                list.Add("IsOpen");
            }
            
            if (Icon != newVm.Icon)
            {
                list.Add("Icon");
            }
            
            if (HasIcon != newVm.HasIcon)
            {
                list.Add("HasIcon");
            }
            
            if (QuickActionIcon != newVm.QuickActionIcon)
            {
                list.Add("QuickActionIcon");
            }
            
            // IsQuickActionEnabled is not compared on its own; it is raised only together with a
            // HasQuickAction change.
            if (HasQuickAction != newVm.HasQuickAction)
            {
                list.Add("HasQuickAction");
                list.Add("IsQuickActionEnabled");
            }
            
            if (MultiSelectBorderColor != newVm.MultiSelectBorderColor)
            {
                list.Add("MultiSelectBorderColor");
            }
            
            if (MultiSelectBackgroundColor != newVm.MultiSelectBackgroundColor)
            {
                list.Add("MultiSelectBackgroundColor");
            }
            
            if (OneBoolQuickAction != newVm.OneBoolQuickAction)
            {
                list.Add("OneBoolQuickAction");
            }
            
            if (QuickEditBoolValue != newVm.QuickEditBoolValue)
            {
                list.Add("QuickEditBoolValue");
            }
            
            if (HoldPlaceForQuickAE != newVm.HoldPlaceForQuickAE)
            {
                list.Add("HoldPlaceForQuickAE");
            }
            
            if (RFIDStatus != newVm.RFIDStatus)
            {
                list.Add("RFIDStatus");
            }
            
            if (RFIDRSSI != newVm.RFIDRSSI)
            {
                list.Add("RFIDRSSI");
            }
            
            if (IsRFIDRSSIValueVisible != newVm.IsRFIDRSSIValueVisible)
            {
                list.Add("IsRFIDRSSIValueVisible");
            }
            
            if (IsRFIDNewSignVisible != newVm.IsRFIDNewSignVisible)
            {
                list.Add("IsRFIDNewSignVisible");
            }
            
            if (IsRFIDFailedSignVisible != newVm.IsRFIDFailedSignVisible)
            {
                list.Add("IsRFIDFailedSignVisible");
            }
            
            // ColumnNumber is not changed by ReplaceRow, so this differs whenever this instance
            // has a column count, because the temporary one has none. The two colors that depend
            // on it are raised along with it.
            if (ColumnNumber != newVm.ColumnNumber)
            {
                list.Add("ColumnNumber");
                list.Add("BackgroundColor");
                list.Add("BorderColor");
            }
            
            if (RFIDNewIndicatorColor != newVm.RFIDNewIndicatorColor)
            {
                list.Add("RFIDNewIndicatorColor");
            }
            
            if (IsUnreadVisible != newVm.IsUnreadVisible)
            {
                list.Add("IsUnreadVisible");
            }
            
            if (UnreadStripColor != newVm.UnreadStripColor)
            {
                list.Add("UnreadStripColor");
            }

            return list;
        }

        /// <summary>
        /// Row is set to null before Cleanup, so any getter that reads Row throws afterwards;
        /// bindings must let go of this instance before Destroy is called.
        /// </summary>
        public void Destroy()
        {
            Row = null;
            Cleanup();
        }
    }
}
