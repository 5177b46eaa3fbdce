/*
 * Shows a scrolling list of two-line rows in a form with a header, a bottom toolbar and a hint
 * label, and reports taps back to the caller through a callback. Callers set the click callback
 * through Init or SetListItemClicked, then pass rows to an UpdateList overload. Every overload
 * ends in the private UpdateList, which rebuilds templates, icons and data rows from scratch and
 * sizes each row's cells with ApplyCellCustomization. Taps arrive from the list's CellClick and
 * RowSelect events and go through OnItemClicked, which keeps a single check mark when selection is
 * on. _SelectOnly is shared by SetRowFocus, OnRowSelected and OnItemClicked so that focus set by
 * code is not reported as a tap, and the two paint handlers mark the UI ready and run the one list
 * refresh that UpdateList asks for.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Converters;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.RFID;
using AldeLin.Map;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.List
{
    public class ListForm : ListAndCard.ListAndCardFormBase, IListView
    {
        /// <summary>
        /// Receives ListItemRow.Index and a by-tap flag; OnItemClicked always passes true. It is
        /// set by SetListItemClicked and cleared by Destroy.
        /// </summary>
        private Action<int, bool> _ItemClicked;

        /// <summary>
        /// True when the current rows were built in single check-mark mode. It decides whether a
        /// tap moves the check mark and whether RowSelect reports taps.
        /// </summary>
        private bool _Selectable;
        /// <summary>
        /// Toggled by ShowRowChanges. It gives rows check cells that show each item's Selected
        /// value, but taps do not move check marks in this mode.
        /// </summary>
        private bool _MultiSelectMode;
        /// <summary>
        /// Raised just before the code moves SelectedRow itself, so the RowSelect that follows is
        /// swallowed instead of being reported as a tap.
        /// </summary>
        private bool _SelectOnly;
        /// <summary>
        /// When true, every row gets its own focused template as its selected look, and RowSelect
        /// reports taps.
        /// </summary>
        private bool _IsShortcutEnabled;

        /// <summary>
        /// Column names for the shared Mapping. Each Row's data array uses the same order: first
        /// line, second line, checked.
        /// </summary>
        private const string COL_ID_CHECKED = "CheckedColId";
        private const string COL_ID_FIRST_LINE = "FirstLineColId";
        private const string COL_ID_SECOND_LINE = "SecondLineColId";

        /// <summary>
        /// Names of the check image cells in the selectable templates. UpdateList replaces these
        /// cells with CheckCells in every selectable clone.
        /// </summary>
        private const string CELL_ID_CHECK_IMAGE = "checkImageCell";
        private const string CELL_ID_CHECK_IMAGE_FOCUSED = "checkImageCellFocused";
        /// <summary>
        /// Created on the first non-null UpdateList and emptied on each later one. The row icon
        /// buttons draw from it.
        /// </summary>
        private ImageList _ImageList;
        /// <summary>
        /// Maps an icon key to its position in _ImageList.
        /// </summary>
        private Dictionary<string, int> _RowImages;

        private System.ComponentModel.IContainer components;
        private AdvancedList _List;
        private CustomToolbar _Toolbar;
        private RowTemplate rowTemplate1;
        private TextCell textCell1;
        private TextCell textCell2;
        private RowTemplate rowTemplate2;
        private TextCell textCell3;
        private TextCell textCell4;
        private RowTemplate rowTemplateFocused;
        private TextCell textCell5;
        private TextCell textCell6;
        private RowTemplate rowTemplateSelectableFoused;
        private TextCell textCell13;
        private TextCell textCell14;
        private RowTemplate rowTemplateSelectable;
        private TextCell textCell9;
        private TextCell textCell10;
        private ImageCell imageCell2;
        private UIElementPanelControl _InitialSearchlblPanel;
        private UILabel _InitialSearchlbl;
        protected HeaderControl _Header;
        private ImageCell imageCell15;
        private ButtonCell fieldImage;
        private ButtonCell fieldImage2;
        private ButtonCell fieldImage3;
        private ButtonCell fieldImage4;
        private ButtonCell fieldImage5;

        /// <summary>
        /// False until either paint handler has run once.
        /// </summary>
        private bool _IsUIReady;
        public override bool IsUIReady
        {
            get { return _IsUIReady; }
        }

        protected override UIButton ImageMenu
        {
            get { return _Header.GetImageMenu(); }
        }

        private bool _FirstPaint = true;
        private bool _FirstInitialLabelPaint = true;

        /// <summary>
        /// The three Apply steps must come after InitializeComponent, because they change
        /// properties of the controls it creates and so override the designer values.
        /// </summary>
        public ListForm()
        {
            InitializeComponent();

            ApplyResources();
            ApplyColors();
            ApplyScale();
        }

        /// <summary>
        /// Scales the header, the hint panel, the toolbar and the text and image cells of each of
        /// the five designer templates: pairs 1/2, 3/4, 5/6, 13/14 and 9/10. Rows are later cloned
        /// from these designer templates.
        /// </summary>
        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(_Header);

            _InitialSearchlblPanel.Size = MNUserControl.GetScaledSize(_InitialSearchlblPanel.Size);
            MNUserControl.ApplyFont(_InitialSearchlbl, FontStyle.Bold);
            MNUserControl.ApplyLayout(_InitialSearchlbl, false, FontStyle.Bold);

            _Toolbar.Location = MNUserControl.GetScaledLocation(_Toolbar.Location);
            _Toolbar.Size = MNUserControl.GetScaledSize(_Toolbar.Size);

            MNUserControl.ApplyTemplateTextCellScale(textCell1, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell2, FontStyle.Regular);
            fieldImage.Location = MNUserControl.GetScaledLocation(fieldImage.Location);
            fieldImage.Size = MNUserControl.GetScaledSize(fieldImage.Size);

            MNUserControl.ApplyTemplateTextCellScale(textCell3, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell4, FontStyle.Regular);
            fieldImage2.Location = MNUserControl.GetScaledLocation(fieldImage2.Location);
            fieldImage2.Size = MNUserControl.GetScaledSize(fieldImage2.Size);

            MNUserControl.ApplyTemplateTextCellScale(textCell5, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell6, FontStyle.Regular);
            fieldImage3.Location = MNUserControl.GetScaledLocation(fieldImage3.Location);
            fieldImage3.Size = MNUserControl.GetScaledSize(fieldImage3.Size);

            MNUserControl.ApplyTemplateTextCellScale(textCell13, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell14, FontStyle.Regular);
            imageCell15.Location = MNUserControl.GetScaledLocation(imageCell15.Location);
            imageCell15.Size = MNUserControl.GetScaledSize(imageCell15.Size);
            fieldImage4.Location = MNUserControl.GetScaledLocation(fieldImage4.Location);
            fieldImage4.Size = MNUserControl.GetScaledSize(fieldImage4.Size);

            MNUserControl.ApplyTemplateTextCellScale(textCell9, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell10, FontStyle.Regular);
            imageCell2.Location = MNUserControl.GetScaledLocation(imageCell2.Location);
            imageCell2.Size = MNUserControl.GetScaledSize(imageCell2.Size);
            fieldImage5.Location = MNUserControl.GetScaledLocation(fieldImage5.Location);
            fieldImage5.Size = MNUserControl.GetScaledSize(fieldImage5.Size);

            // The width is multiplied in place, so ApplyScale must run only once, as it does from
            // the constructor.
            _List.ScrollbarWidth *= MNUserControl.Scale;

        }

        /// <summary>
        /// Does nothing on this platform.
        /// </summary>
        public void Init(double listHeight)
        {

        }

        public void Init(MNThickness toolbarMargin, int maxWidth)
        {

        }

        /// <summary>
        /// Plain list: there are no check marks, and shortcuts are turned off, so rows get no
        /// focused template.
        /// </summary>
        public void UpdateList(IList<ListItemRow> items, int? focusedIndex)
        {
            UpdateList(items, false, null, focusedIndex, false);
        }

        /// <summary>
        /// hasPagefocus is ignored.
        /// </summary>
        public void UpdateList(IList<ListItemRow> items, int? focusedIndex, bool hasPagefocus, bool isShortcutEnabled)
        {
            UpdateList(items, false, null, focusedIndex, isShortcutEnabled);
        }

        /// <summary>
        /// This is the only overload that turns on check-mark mode.
        /// </summary>
        public void UpdateList(IList<ListItemRow> items, int? selectedIndex, int? focusedIndex, bool isShortcutEnabled)
        {
            // selectedIndex is the position in items whose row starts checked.
            UpdateList(items, true, selectedIndex, focusedIndex, isShortcutEnabled);
        }

        /// <summary>
        /// Resets the image list, the template collection and the data rows, then builds one
        /// template clone and one Row per item. Rows are tagged with their ListItemRow so taps can
        /// report its Index. Focus is applied after the rows exist.
        /// </summary>
        private void UpdateList(IList<ListItemRow> items, bool selectable, int? selectedIndex, int? focusedIndex, bool isShortcutEnabled)
        {
            // A null list leaves the current rows, templates and images untouched. An empty list
            // clears every row.
            if (items == null)
            {
                return;
            }

            // _RowImages holds positions in _ImageList, so the two are always cleared together.
            if (_ImageList != null)
            {
                _ImageList.Images.Clear();
                _RowImages.Clear();
            }
            else
            {
                // The ImageList resizes every added image to 64×64.
                _ImageList = new ImageList {ImageSize = new Size(64, 64)};
                _RowImages = new Dictionary<string, int>();
            }

            // These flags are stored before the rows are built, and the tap handlers read them
            // later.
            _Selectable = selectable;
            _IsShortcutEnabled = isShortcutEnabled;
            // Paired with EndUpdate in the finally block below.
            _List.BeginUpdate();
            // The five designer templates are re-added first so that indexes 0 to 4 always mean
            // rowTemplate1, rowTemplate2, rowTemplateFocused, rowTemplateSelectableFoused and
            // rowTemplateSelectable. The clones below look them up by those positions.
            _List.Templates.Clear();
            _List.Templates.Add(rowTemplate1);
            _List.Templates.Add(rowTemplate2);
            _List.Templates.Add(rowTemplateFocused);
            _List.Templates.Add(rowTemplateSelectableFoused);
            _List.Templates.Add(rowTemplateSelectable);

            // EndUpdate sits in finally so the list leaves update mode even if building a row
            // throws, for example in LoadImage.
            try
            {
                _List.DataRows.Clear();

                // One Mapping is shared by every row; its column order matches the object array
                // passed to each Row.
                var mapping = new Mapping(new[] { COL_ID_FIRST_LINE, COL_ID_SECOND_LINE, COL_ID_CHECKED });
                // The primary screen width, not the list width, drives every row's cell layout.
                int screenWidth = Screen.PrimaryScreen.Bounds.Width;
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    RowTemplate template;
                    RowTemplate templateFocused;
                    // Multi-select mode uses the check templates even when selectable is false.
                    if (selectable || _MultiSelectMode)
                    {
                        // Index 4 is rowTemplateSelectable and index 3 is
                        // rowTemplateSelectableFoused.
                        template = _List.Templates[4].Clone();
                        templateFocused = _List.Templates[3].Clone();

                        // The designer image cell is swapped for a CheckCell bound to
                        // COL_ID_CHECKED, so the check mark follows the row's bool value.
                        var imageCell = (ImageCell)template.CellTemplates[CELL_ID_CHECK_IMAGE];
                        // The colour argument is white here and the designer's focused blue below,
                        // the same background colours the designer gives these two templates.
                        var checkCell = new CheckCell(ImageHelper.GetResourceImage("Resources.selected"), null, Color.White);
                        checkCell.CellSource.ColumnName = COL_ID_CHECKED;
                        checkCell.CellSource.SourceType = CellSourceType.Data;
                        checkCell.Name = CELL_ID_CHECK_IMAGE;
                        checkCell.Anchor = imageCell.Anchor;
                        checkCell.Alignment = imageCell.Alignment;
                        checkCell.Size = imageCell.Size;
                        checkCell.Location = imageCell.Location;
                        template.CellTemplates[CELL_ID_CHECK_IMAGE] = checkCell;

                        // The cast throws if the focused cell is not an ImageCell. The geometry is
                        // copied from the unfocused cell, so both check marks sit in the same
                        // place.
                        var focusedImageCell = (ImageCell)templateFocused.CellTemplates[CELL_ID_CHECK_IMAGE_FOCUSED];
                        var checkCell2 = new CheckCell(ImageHelper.GetResourceImage("Resources.selected"), null, Color.FromArgb(34, 125, 175));
                        checkCell2.CellSource.ColumnName = COL_ID_CHECKED;
                        checkCell2.CellSource.SourceType = CellSourceType.Data;
                        checkCell2.Name = CELL_ID_CHECK_IMAGE;
                        checkCell2.Anchor = imageCell.Anchor;
                        checkCell2.Alignment = imageCell.Alignment;
                        checkCell2.Size = imageCell.Size;
                        checkCell2.Location = imageCell.Location;
                        templateFocused.CellTemplates[CELL_ID_CHECK_IMAGE_FOCUSED] = checkCell2;
                    }
                    else
                    {
                        // Index 0 is rowTemplate1 and index 2 is rowTemplateFocused.
                        template = _List.Templates[0].Clone();
                        templateFocused = _List.Templates[2].Clone();
                    }

                    // The item's colours replace the clone's defaults. Cell templates 0 and 1 are
                    // the first and second text cells, in the order the designer added them.
                    template.BackColor = MNColorToColorConverter.Convert(item.BackgroundColor);
                    template.CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(item.FirstLineColor);
                    template.CellTemplates[1].ForeColor = MNColorToColorConverter.Convert(item.SecondLineColor);

                    // A Theme-typed first-line colour is not copied, so the focused row keeps its
                    // template's own first-line colour.
                    if(item.FirstLineColor.Type != MNColorType.FirstLine)
                    {
                        templateFocused.CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(item.FirstLineColor);
                    }

                    // Black, and the FirstLineTextColor type, likewise leave the focused second
                    // line at its template colour.
                    if(item.SecondLineColor.Type != MNColorType.FirstLine &&
                       MNColorToColorConverter.Convert(item.SecondLineColor) != Color.Black)
                    {
                        templateFocused.CellTemplates[1].ForeColor = MNColorToColorConverter.Convert(item.SecondLineColor);
                    }

                    // Each distinct Icon key is loaded once, and rows sharing a key share one
                    // ImageList slot. This must run before ApplyCellCustomization, which reads
                    // _RowImages[item.Icon].
                    if (item.HasIcon && !_RowImages.ContainsKey(item.Icon))
                    {
                        // The image is scaled to the 64×64 ImageList size when added, and the icon
                        // cell resizes it for display.
                        var image = ImageHelper.LoadImage(item.Icon);

                        _ImageList.Images.Add(image);
                        // For example, icons "a", "b", "a" give slots 0 and 1, and the third row
                        // reuses slot 0.
                        _RowImages[item.Icon] = _ImageList.Images.Count - 1;
                    }

                    // Every row gets its own template clone, plus a focused clone when shortcuts
                    // are on, so the collection grows with each row and is reset above on every
                    // call. For example, 10 items with shortcuts give 5 + 20 = 25 templates.
                    _List.Templates.Add(template);
                    // The template was just appended, so this is Templates.Count − 1.
                    int templateIndex = _List.Templates.IndexOf(template);
                    bool isChecked = false;
                    if (selectable)
                    {
                        // A null selectedIndex leaves every row unchecked.
                        isChecked = selectedIndex.HasValue && i == selectedIndex.Value;
                    }
                    else if (_MultiSelectMode)
                    {
                        isChecked = item.Selected;
                    }
                    // Stays −1 only when shortcuts are off, and then it is not used.
                    int templateFocusedIndex = -1;
                    if (_IsShortcutEnabled)
                    {
                        _List.Templates.Add(templateFocused);
                        templateFocusedIndex = _List.Templates.IndexOf(templateFocused);
                    }
                    // Without shortcuts the row's selected template is its normal one, so a
                    // focused row shows no highlight.
                    _List.DataRows.Add(new Row(templateIndex, _IsShortcutEnabled ? templateFocusedIndex : templateIndex,
                        new object[] { item.FirstLine, item.SecondLine, isChecked}, mapping) {Tag = item});

                    // Both clones are laid out, even when the focused clone was not added to the
                    // list.
                    ApplyCellCustomization(item, template, screenWidth);
                    ApplyCellCustomization(item, templateFocused, screenWidth);
                }
            }
            finally
            {
                _List.EndUpdate();
            }

            // Focus is set after EndUpdate because SetRowFocus needs the rows in DataRows. A null
            // list returns earlier and never reaches this point.
            if (focusedIndex != null)
            {
                SetRowFocus(focusedIndex.Value);
            }

            // The next paint then calls _List.Refresh once.
            _ListRefreshNeeded = true;
        }

        /// <summary>
        /// Reports a tap on any cell of the row, whatever the selection mode.
        /// </summary>
        private void OnCellClicked(object sender, CellEventArgs e)
        {
            OnItemClicked(e.DataRow);
        }

        protected override HeaderControl GetHeaderControl()
        {
            return _Header;
        }

        /// <summary>
        /// The selectable flag from Init or ReInit. Only the UpdateList overload that takes map
        /// points uses it.
        /// </summary>
        private bool _SelectableByInit;
        /// <summary>
        /// The last rows given to the map overload of UpdateList. ShowRowChanges rebuilds from it;
        /// while it is null, that rebuild returns early.
        /// </summary>
        private IList<ListItemRow> _Items;

        /// <summary>
        /// The item click reports the row index; this platform has no quick actions, quick edit,
        /// refresh button or RFID filtering on its list.
        /// </summary>
        public void Init(bool readOnly, bool displayImage, bool selectable, Action<int> itemClicked,
            Action<OfflineCardId> itemClickedCardId, Action<int> itemLongClicked,
            Action<MNRect, int> quickActionClicked, Func<int, bool, bool> quickEditBoolChanged,
            Action onLoaded, Action refreshClicked, bool isRFIDPage, Action<int> rssiValueChangedAction,
            int rssiValue, Action<RFIDItemStatus> rfidVisibilityClicked, List<RFIDVisibilityMenuItem> rfidVisibility,
            AldeLin.Style.ListPageStyle pageStyle, string[,] gridTextFormats)
        {
            // Takes effect only at the next call to the map overload of UpdateList.
            _SelectableByInit = selectable;
            // Adapts the one-argument callback and drops the by-tap flag. The other callbacks and
            // options are ignored.
            SetListItemClicked((index, byTap) => itemClicked(index));
            SetOnLoadedDelegate(onLoaded);
        }

        public void ReInit(bool readOnly, bool displayImage, bool selectable, bool isRFIDPage, int rssiValue, List<RFIDVisibilityMenuItem> rfidVisibilities, AldeLin.Style.ListPageStyle pageStyle, string[,] gridTextFormats)
        {
            // Only the selectable flag is kept.
            _SelectableByInit = selectable;
        }

        public void UpdateList(IList<ListItemRow> items, bool isRowFocusPossible, List<MapPoint> mapPoint, bool isMapMode, ShowIconType showRowIconType)
        {
            // Map points, map mode, row focus and icon type are ignored. Rows start with no check
            // and no focus, and the shortcut setting keeps its last value.
            _Items = items;
            UpdateList(items, _SelectableByInit, null, null, _IsShortcutEnabled);
        }

        /// <summary>
        /// Any row change builds the list again from the rows last given.
        /// </summary>
        public void ShowRowChanges(ListItemRowAction action, Dictionary<int, List<ListItemRowProperty>> rowChanges)
        {
            // in multiple selection the rows show their check marks (the rows' Selected)
            if (action == ListItemRowAction.MultiSelectModeOn || action == ListItemRowAction.MultiSelectModeOff)
                _MultiSelectMode = action == ListItemRowAction.MultiSelectModeOn;
            // rowChanges is ignored. The rebuild passes a null selectedIndex, so in single mode
            // every check mark is cleared.
            UpdateList(_Items, _Selectable, null, null, _IsShortcutEnabled);
        }

        public void SetSelectionInfo(bool selectable, List<int> selectedValueFieldIndexes, int? selectedVisibleValueFieldIndex, List<string> sourceFieldNames)
        {
        }

        /// <summary>
        /// Returns a zero-size rectangle at the list's top-left, because there are no quick action
        /// buttons.
        /// </summary>
        public MNRect GetQuickActionButtonRect(int index)
        {
            return new MNRect(_List.Left, _List.Top, 0, 0);
        }

        /// <summary>
        /// There is no RFID filtering panel here, so this and SetRFIDVisibilityItem do nothing.
        /// </summary>
        public void ShowHideRFIDVisibilitySettingPanel(RFIDFilteringPanelVisibility visibletype)
        {
        }

        public void SetRFIDVisibilityItem(RFIDVisibilityMenuItem item)
        {
        }

        public void SetEmptyListFocus()
        {

        }

        public void RemoveEmptyListFocus()
        {

        }

        /// <summary>
        /// Replaces any earlier callback.
        /// </summary>
        public void SetListItemClicked(Action<int, bool> itemClicked)
        {
            _ItemClicked = itemClicked;
        }

        /// <summary>
        /// The card-id callback is not used on this platform.
        /// </summary>
        public void SetListItemClicked(Action<OfflineCardId> itemClicked)
        {

        }

        /// <summary>
        /// Only toolbar visibility is applied; readOnly and displayImage are ignored.
        /// </summary>
        public void SetMode(bool readOnly, bool displayImage, bool toolbarVisible)
        {
            _Toolbar.Visible = toolbarVisible;
        }

        public void SetInitialSearchLabelVisible(bool showInitial, bool showEmptyList)
        {
            // When both flags are set, showInitial takes precedence.
            if (showInitial || showEmptyList)
            {
                _InitialSearchlbl.Text = showInitial ?
                    Strings.EMPTY_LIST_NOTIFICATION :
                    Strings.NO_ITEMS_TO_DISPLAY;

                // The label and its panel are shown and hidden together. The panel is docked to
                // fill the same area as the list.
                _InitialSearchlbl.Visible = true;
                _InitialSearchlblPanel.Visible = true;
            }
            else
            {
                _InitialSearchlbl.Visible = false;
                _InitialSearchlblPanel.Visible = false;
            }
        }

        public void SetSelectionInfo(bool selectable, int? selectedValueFieldIndex, int? selectedVisibleValueFieldIndex)
        {

        }

        /// <summary>
        /// index must be within DataRows when the list has rows; with no rows the call does
        /// nothing. _SelectOnly is raised only when the selected row actually changes, so the
        /// RowSelect that follows is not reported as a tap.
        /// </summary>
        public void SetRowFocus(int index)
        {
            if (_List.DataRows.Count > 0 && !Equals(_List.SelectedRow, _List.DataRows[index]))
            {
                _SelectOnly = true;
                // With 3 rows, for example, index 5 throws instead of being ignored.
                _List.SelectedRow = _List.DataRows[index];
            }
        }

        public void RemoveRowFocus()
        {

        }

        protected override CustomToolbar GetToolbar()
        {
            return _Toolbar;
        }

        /// <summary>
        /// After programmatic focus, the first RowSelect only clears _SelectOnly. When neither
        /// selection nor shortcuts are on, RowSelect never reports, and taps arrive through
        /// CellClick alone.
        /// </summary>
        private void OnRowSelected(object sender, RowEventArgs e)
        {
            // Here every RowSelect only clears the flag, so a tap is reported once, by
            // OnCellClicked.
            if (!_Selectable && !_IsShortcutEnabled)
            {
                _SelectOnly = false;
                return;
            }

            if (!_SelectOnly)
            {
                OnItemClicked(e.DataRow);
            }
            else
            {
                _SelectOnly = false;
            }
        }

        /// <summary>
        /// _ItemClicked must be set through SetListItemClicked before the first tap. The callback
        /// gets ListItemRow.Index from the row's Tag, not the row's position in DataRows.
        /// </summary>
        private void OnItemClicked(Row actualRow)
        {
            // Only single-selection mode moves the check mark; in multi-select mode the row's
            // value is left for the caller.
            if (_Selectable)
            {
                SetSelection(actualRow);
            }

            // Tag was set to the ListItemRow when the row was built in UpdateList.
            _ItemClicked(((ListItemRow)actualRow.Tag).Index, true);
            _SelectOnly = false;
        }

        /// <summary>
        /// Keeps at most one row checked. Tapping the row that is already checked changes nothing,
        /// so a tap never unchecks.
        /// </summary>
        private void SetSelection(Row actualRow)
        {
            // Reads the bool stored in the row's third data column.
            if ((bool)actualRow[COL_ID_CHECKED])
                return;

            // Clears every row on each change, so the cost grows with the row count.
            foreach (Row row in _List.DataRows)
            {
                row[COL_ID_CHECKED] = false;
            }

            actualRow[COL_ID_CHECKED] = true;
        }

        /// <summary>
        /// Starts true, so the first paint also refreshes the list.
        /// </summary>
        private bool _ListRefreshNeeded = true;
        /// <summary>
        /// The list's Paint handler.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            // Runs once per form. The selected row is fetched again from DataRows by its index,
            // and the UI is marked ready.
            if (_FirstPaint)
            {
                if (_Selectable && _List.SelectedRow != null && _List.DataRows != null)
                {
                    _List.SelectedRow = _List.DataRows[_List.SelectedRow.Index];
                }
                _FirstPaint = false;
                _IsUIReady = true;

            }
            if (_ListRefreshNeeded)
            {
                // The flag is cleared before Refresh, so the repaint that Refresh causes does not
                // refresh again.
                _ListRefreshNeeded = false;
                _List.Refresh();
            }
        }

        /// <summary>
        /// The Paint handler of the hint label.
        /// </summary>
        private void OnPaint(object sender, UIPaintEventArgs e, Rectangle rect)
        {
            // OnLoaded runs only on the first paint of the hint label.
            if (_FirstInitialLabelPaint)
            {
                // OnLoaded comes from the base class; Init passes the loaded delegate to it
                // through SetOnLoadedDelegate.
                OnLoaded();
            }
            _FirstInitialLabelPaint = false;
            _IsUIReady = true;
        }

        /// <summary>
        /// index must be a valid DataRows position. This clears _SelectOnly and repaints without
        /// calling the click callback.
        /// </summary>
        public void SetSelection(int index)
        {
            _SelectOnly = false;
            // Moves the check mark even when the list was not built as selectable.
            SetSelection(_List.DataRows[index]);
            _List.Refresh();
        }

        /// <summary>
        /// Theme colours replace the designer's fixed blue first-line text in the unfocused
        /// templates and set the highlight background for both focused templates and the form
        /// itself.
        /// </summary>
        private void ApplyColors()
        {
            textCell1.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);
            textCell1.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);
            textCell3.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);
            textCell3.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);

            rowTemplateFocused.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            rowTemplateSelectableFoused.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            textCell9.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);
            textCell9.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.MainText);

            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
        }

        /// <summary>
        /// Widths come from the screen, not from the list. With a 240-pixel screen, the 15-pixel
        /// check image and a 32-pixel icon, adjustedWidth = 240 − 15 − 5 − 20 = 200. The check
        /// image then sits at x 200, and both text lines start at x 37 with width 200 − 12 − 32 =
        /// 156. With no check image and no icon, the text starts at x 5 with width 220 − 12 = 208.
        /// </summary>
        private void ApplyCellCustomization(ListItemRow item, RowTemplate template, int width)
        {
            // Every designer template has a ButtonCell named "fieldImage", so this cast holds for
            // any clone.
            var icon = (ButtonCell)template.CellTemplates["fieldImage"];
            // The icon cell is hidden for rows without an icon, and the text then starts at the
            // left edge.
            bool hasIcon = item.HasIcon;
            // The icon width is 32 before scaling, or 0 when the row has no icon.
            int offset = hasIcon ? icon.Bounds.Width : 0;
            icon.Visible = hasIcon;
            if (hasIcon)
            {
                icon.ImageList = _ImageList;
                icon.ImageIndex = _RowImages[item.Icon];
            }

            const int padding = 20;
            // The check image is moved to the right edge, and the text narrows to leave room for
            // it.
            var checkImg = (ImageCell) template.CellTemplates[CELL_ID_CHECK_IMAGE];
            // Without a visible check image, the text may run to 20 pixels short of the screen
            // width.
            int adjustedWidth = width - padding;
            if (checkImg != null && checkImg.Visible)
            {
                adjustedWidth = width - checkImg.Bounds.Width - 5 - padding;
                checkImg.Bounds = new Rectangle(adjustedWidth, checkImg.Bounds.Y, checkImg.Bounds.Width, checkImg.Bounds.Height);
            }

            var firstLine = (TextCell) template.CellTemplates[COL_ID_FIRST_LINE];
            if (firstLine != null)
            {
                // Both lines get the same left edge and width, so the second line stays aligned
                // under the first.
                firstLine.Bounds = new Rectangle(5 + offset, firstLine.Bounds.Y, adjustedWidth - 12 - offset, firstLine.Bounds.Height);
            }

            var secondLine = (TextCell)template.CellTemplates[COL_ID_SECOND_LINE];
            if (secondLine != null)
            {
                secondLine.Bounds = new Rectangle(5 + offset, secondLine.Bounds.Y, adjustedWidth - 12 - offset, secondLine.Bounds.Height);
            }
        }

        public void SelectListItem(int index)
        {
            
        }

        public void RemoveSelection()
        {
            
        }

        public void ScrollToItem(int index, bool isCardDeleted)
        {
        }

        /// <summary>
        /// Runs the base teardown first, then drops the click callback and tears down the header
        /// and the toolbar.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _ItemClicked = null;

            _Header.Destroy();
            _Toolbar.Destroy();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes components only when called from Dispose, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the five row templates in the same order that UpdateList later adds them again.
        /// It docks the header, toolbar, list and hint panel, and wires the list's paint, RowSelect
        /// and CellClick events and the header's menu and close events.
        /// </summary>
        private void InitializeComponent()
        {
            _List = new AdvancedList();
            rowTemplate1 = new RowTemplate();
            textCell1 = new TextCell();
            textCell2 = new TextCell();
            rowTemplate2 = new RowTemplate();
            textCell3 = new TextCell();
            textCell4 = new TextCell();
            rowTemplateFocused = new RowTemplate();
            textCell5 = new TextCell();
            textCell6 = new TextCell();
            rowTemplateSelectableFoused = new RowTemplate();
            textCell13 = new TextCell();
            textCell14 = new TextCell();
            imageCell15 = new ImageCell();
            rowTemplateSelectable = new RowTemplate();
            textCell9 = new TextCell();
            textCell10 = new TextCell();
            imageCell2 = new ImageCell();
            fieldImage = new ButtonCell();
            fieldImage2 = new ButtonCell();
            fieldImage3 = new ButtonCell();
            fieldImage4 = new ButtonCell();
            fieldImage5 = new ButtonCell();
            _Toolbar = new CustomToolbar();
            _InitialSearchlblPanel = new UIElementPanelControl();
            _InitialSearchlbl = new UILabel();
            _Header = new HeaderControl();
            _InitialSearchlblPanel.SuspendElementLayout();
            SuspendLayout();
            // 
            // _List
            // 
            _List.AutoSelectRow = false;
            _List.BackColor = Color.White;
            _List.DataRows.Clear();
            _List.Dock = DockStyle.Fill;
            _List.GridColor = Color.FromArgb(171, 171, 171);
            _List.Location = new Point(0, 36);
            _List.Name = "_List";
            _List.Size = new Size(238, 211);
            _List.TabIndex = 3;
            _List.Templates.Add(rowTemplate1);
            _List.Templates.Add(rowTemplate2);
            _List.Templates.Add(rowTemplateFocused);
            _List.Templates.Add(rowTemplateSelectableFoused);
            _List.Templates.Add(rowTemplateSelectable);
            _List.TouchScrolling = true;
            _List.Paint += new PaintEventHandler(OnPaint);
            _List.RowSelect += new RowEventHandler(OnRowSelected);
            _List.CellClick += new CellEventHandler(OnCellClicked);
            // 
            // rowTemplate1
            // 
            rowTemplate1.BackColor = Color.White;
            rowTemplate1.CellTemplates.Add(textCell1);
            rowTemplate1.CellTemplates.Add(textCell2);
            rowTemplate1.CellTemplates.Add(fieldImage);
            rowTemplate1.ForeColor = Color.Black;
            rowTemplate1.Height = -1;
            rowTemplate1.Name = "rowTemplate1";
            // 
            // textCell1
            // 
            textCell1.CustomizeCell = true;
            textCell1.AutoHeight = true;
            textCell1.CellSource.ColumnName = COL_ID_FIRST_LINE;
            textCell1.FormatString = " {0}";
            textCell1.DesignName = "textCell1";
            textCell1.ForeColor = Color.FromArgb(34, 125, 175);
            textCell1.Location = new Point(0, 0);
            textCell1.Name = COL_ID_FIRST_LINE;
            textCell1.SelectedBackColor = Color.Transparent;
            textCell1.SelectedForeColor = Color.FromArgb(34, 125, 175);
            textCell1.Size = new Size(-1, 0);
            textCell1.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell2
            // 
            textCell2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            textCell2.AutoHeight = true;
            textCell2.CellSource.ColumnName = COL_ID_SECOND_LINE;
            textCell2.FormatString = " {0}";
            textCell2.DesignName = "textCell2";
            textCell2.Location = new Point(5, 0);
            textCell2.Name = COL_ID_SECOND_LINE;
            textCell2.Size = new Size(-1, 0);
            // 
            // rowTemplate2
            // 
            rowTemplate2.BackColor = Color.FromArgb(230, 230, 230);
            rowTemplate2.CellTemplates.Add(textCell3);
            rowTemplate2.CellTemplates.Add(textCell4);
            rowTemplate2.CellTemplates.Add(fieldImage2);
            rowTemplate2.ForeColor = Color.Black;
            rowTemplate2.Height = -1;
            rowTemplate2.Name = "rowTemplate2";
            // 
            // textCell3
            // 
            textCell3.CustomizeCell = true;
            textCell3.AutoHeight = true;
            textCell3.CellSource.ColumnName = COL_ID_FIRST_LINE;
            textCell3.FormatString = " {0}";
            textCell3.DesignName = "textCell3";
            textCell3.ForeColor = Color.FromArgb(34, 125, 175);
            textCell3.Location = new Point(0, 0);
            textCell3.Name = COL_ID_FIRST_LINE;
            textCell3.SelectedBackColor = Color.Transparent;
            textCell3.SelectedForeColor = Color.FromArgb(34, 125, 175);
            textCell3.Size = new Size(-1, 0);
            textCell3.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell4
            // 
            textCell4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            textCell4.AutoHeight = true;
            textCell4.CellSource.ColumnName = COL_ID_SECOND_LINE;
            textCell4.FormatString = " {0}";
            textCell4.DesignName = "textCell4";
            textCell4.Location = new Point(5, 0);
            textCell4.Name = COL_ID_SECOND_LINE;
            textCell4.Size = new Size(-1, 0);
            // 
            // rowTemplateFocused
            // 
            rowTemplateFocused.BackColor = Color.FromArgb(34, 125, 175);
            rowTemplateFocused.CellTemplates.Add(textCell5);
            rowTemplateFocused.CellTemplates.Add(textCell6);
            rowTemplateFocused.CellTemplates.Add(fieldImage3);
            rowTemplateFocused.ForeColor = Color.Black;
            rowTemplateFocused.Height = -1;
            rowTemplateFocused.Name = "rowTemplateFocused";
            // 
            // textCell5
            // 
            textCell5.CustomizeCell = true;
            textCell5.AutoHeight = true;
            textCell5.CellSource.ColumnName = COL_ID_FIRST_LINE;
            textCell5.FormatString = " {0}";
            textCell5.DesignName = "textCell5";
            textCell5.ForeColor = Color.White;
            textCell5.Location = new Point(0, 0);
            textCell5.Name = COL_ID_FIRST_LINE;
            textCell5.SelectedBackColor = Color.Transparent;
            textCell5.SelectedForeColor = Color.White;
            textCell5.Size = new Size(-1, 0);
            textCell5.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell6
            // 
            textCell6.AutoHeight = true;
            textCell6.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            textCell6.CellSource.ColumnName = COL_ID_SECOND_LINE;
            textCell6.FormatString = " {0}";
            textCell6.DesignName = "textCell6";
            textCell6.ForeColor = Color.White;
            textCell6.Location = new Point(5, 0);
            textCell6.Name = COL_ID_SECOND_LINE;
            textCell6.SelectedForeColor = Color.White;
            textCell6.Size = new Size(-1, 0);
            // 
            // rowTemplateSelectableFoused
            // 
            rowTemplateSelectableFoused.BackColor = Color.FromArgb(34, 125, 175);
            rowTemplateSelectableFoused.CellTemplates.Add(textCell13);
            rowTemplateSelectableFoused.CellTemplates.Add(textCell14);
            rowTemplateSelectableFoused.CellTemplates.Add(imageCell15);
            rowTemplateSelectableFoused.CellTemplates.Add(fieldImage4);
            rowTemplateSelectableFoused.ForeColor = Color.Black;
            rowTemplateSelectableFoused.Height = -1;
            rowTemplateSelectableFoused.Name = "rowTemplateSelectableFoused";
            // 
            // textCell13
            // 
            textCell13.CustomizeCell = true;
            textCell13.AutoHeight = true;
            textCell13.CellSource.ColumnName = COL_ID_FIRST_LINE;
            textCell13.FormatString = " {0}";
            textCell13.DesignName = "textCell13";
            textCell13.ForeColor = Color.White;
            textCell13.Location = new Point(1, 0);
            textCell13.SelectedBackColor = Color.Transparent;
            textCell13.SelectedForeColor = Color.White;
            textCell13.Size = new Size(-1, 0);
            textCell13.Name = COL_ID_FIRST_LINE;
            textCell13.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell14
            // 
            textCell14.AutoHeight = true;
            textCell14.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            textCell14.CellSource.ColumnName = COL_ID_SECOND_LINE;
            textCell14.FormatString = " {0}";
            textCell14.DesignName = "textCell14";
            textCell14.ForeColor = Color.White;
            textCell14.Location = new Point(6, 0);
            textCell14.SelectedForeColor = Color.White;
            textCell14.Name = COL_ID_SECOND_LINE;
            textCell14.Size = new Size(-1, 0);
            // 
            // imageCell15
            // 
            imageCell15.Alignment = Resco.Controls.AdvancedList.Alignment.TopCenter;
            imageCell15.CellSource.ColumnName = "Checked";
            imageCell15.DesignName = "imageCell15";
            imageCell15.Location = new Point(1, 8);
            imageCell15.Name = CELL_ID_CHECK_IMAGE_FOCUSED;
            imageCell15.Size = new Size(15, 15);
            // 
            // rowTemplateSelectable
            // 
            rowTemplateSelectable.BackColor = Color.White;
            rowTemplateSelectable.CellTemplates.Add(textCell9);
            rowTemplateSelectable.CellTemplates.Add(textCell10);
            rowTemplateSelectable.CellTemplates.Add(imageCell2);
            rowTemplateSelectable.CellTemplates.Add(fieldImage5);
            rowTemplateSelectable.ForeColor = Color.Black;
            rowTemplateSelectable.Height = -1;
            rowTemplateSelectable.Name = "rowTemplateSelectable";
            // 
            // textCell9
            // 
            textCell9.CustomizeCell = true;
            textCell9.AutoHeight = true;
            textCell9.CellSource.ColumnName = COL_ID_FIRST_LINE;
            textCell9.FormatString = " {0}";
            textCell9.DesignName = "textCell9";
            textCell9.ForeColor = Color.FromArgb(34, 125, 175);
            textCell9.Location = new Point(1, 0);
            textCell9.SelectedBackColor = Color.Transparent;
            textCell9.SelectedForeColor = Color.FromArgb(34, 125, 175);
            textCell9.Size = new Size(-1, 0);
            textCell9.Name = COL_ID_FIRST_LINE;
            textCell9.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell10
            // 
            textCell10.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            textCell10.AutoHeight = true;
            textCell10.CellSource.ColumnName = COL_ID_SECOND_LINE;
            textCell10.FormatString = " {0}";
            textCell10.DesignName = "textCell10";
            textCell10.Location = new Point(6, 0);
            textCell10.Name = COL_ID_SECOND_LINE;
            textCell10.Size = new Size(-1, 0);
            // 
            // imageCell2
            // 
            imageCell2.Alignment = Resco.Controls.AdvancedList.Alignment.TopCenter;
            imageCell2.CellSource.ColumnName = "Checked";
            imageCell2.DesignName = "imageCell2";
            imageCell2.Location = new Point(1, 8);
            imageCell2.Name = CELL_ID_CHECK_IMAGE;
            imageCell2.Size = new Size(15, 15);
            // 
            // fieldImage
            // 
            fieldImage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            fieldImage.AutoHeight = true;
            fieldImage.AutoResizeImage = true;
            fieldImage.AutoTransparent = true;
            fieldImage.BorderColor = Color.Transparent;
            fieldImage.DesignName = "fieldImage";
            fieldImage.Location = new Point(0, 0);
            fieldImage.Name = "fieldImage";
            fieldImage.PressedBackColor = Color.Transparent;
            fieldImage.PressedBorderColor = Color.Transparent;
            fieldImage.Selectable = true;
            fieldImage.Size = new Size(32, 32);
            fieldImage.Visible = true;
            // 
            // fieldImage2
            // 
            fieldImage2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            fieldImage2.AutoHeight = true;
            fieldImage2.AutoResizeImage = true;
            fieldImage2.AutoTransparent = true;
            fieldImage2.BorderColor = Color.Transparent;
            fieldImage2.DesignName = "fieldImage2";
            fieldImage2.Location = new Point(0, 0);
            fieldImage2.Name = "fieldImage";
            fieldImage2.PressedBackColor = Color.Transparent;
            fieldImage2.PressedBorderColor = Color.Transparent;
            fieldImage2.Selectable = true;
            fieldImage2.Size = new Size(32, 32);
            fieldImage2.Visible = true;
            // 
            // fieldImage3
            // 
            fieldImage3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            fieldImage3.AutoHeight = true;
            fieldImage3.AutoResizeImage = true;
            fieldImage3.AutoTransparent = true;
            fieldImage3.BorderColor = Color.Transparent;
            fieldImage3.DesignName = "fieldImage3";
            fieldImage3.Location = new Point(0, 0);
            fieldImage3.Name = "fieldImage";
            fieldImage3.PressedBackColor = Color.Transparent;
            fieldImage3.PressedBorderColor = Color.Transparent;
            fieldImage3.Selectable = true;
            fieldImage3.Size = new Size(32, 32);
            fieldImage3.Visible = true;
            // 
            // fieldImage4
            // 
            fieldImage4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            fieldImage4.AutoHeight = true;
            fieldImage4.AutoResizeImage = true;
            fieldImage4.AutoTransparent = true;
            fieldImage4.BorderColor = Color.Transparent;
            fieldImage4.DesignName = "fieldImage4";
            fieldImage4.Location = new Point(0, 0);
            fieldImage4.Name = "fieldImage";
            fieldImage4.PressedBackColor = Color.Transparent;
            fieldImage4.PressedBorderColor = Color.Transparent;
            fieldImage4.Selectable = true;
            fieldImage4.Size = new Size(32, 32);
            fieldImage4.Visible = true;
            // 
            // fieldImage5
            // 
            fieldImage5.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            fieldImage5.AutoHeight = true;
            fieldImage5.AutoResizeImage = true;
            fieldImage5.AutoTransparent = true;
            fieldImage5.BorderColor = Color.Transparent;
            fieldImage5.DesignName = "fieldImage5";
            fieldImage5.Location = new Point(0, 0);
            fieldImage5.Name = "fieldImage";
            fieldImage5.PressedBackColor = Color.Transparent;
            fieldImage5.PressedBorderColor = Color.Transparent;
            fieldImage5.Selectable = true;
            fieldImage5.Size = new Size(32, 32);
            fieldImage5.Visible = true;
            // 
            // _Toolbar
            // 
            _Toolbar.Dock = DockStyle.Bottom;
            _Toolbar.Location = new Point(0, 247);
            _Toolbar.Name = "_Toolbar";
            _Toolbar.Size = new Size(238, 48);
            _Toolbar.MaximumItemPerRow = 5;
            _Toolbar.TabIndex = 4;
            // 
            // _InitialSearchlblPanel
            // 
            _InitialSearchlblPanel.BackColor = Color.White;
            _InitialSearchlblPanel.Children.Add(_InitialSearchlbl);
            _InitialSearchlblPanel.Dock = DockStyle.Fill;
            _InitialSearchlblPanel.Location = new Point(0, 36);
            _InitialSearchlblPanel.Name = "_InitialSearchlblPanel";
            _InitialSearchlblPanel.Size = new Size(238, 211);
            _InitialSearchlblPanel.TabIndex = 5;
            // 
            // _InitialSearchlbl
            // 
            _InitialSearchlbl.AutoSize = false;
            _InitialSearchlbl.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            _InitialSearchlbl.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Stretch, 0, 0, 0, 0, 238, 211);
            _InitialSearchlbl.Name = "_InitialSearchlbl";
            _InitialSearchlbl.Text = "Text";
            _InitialSearchlbl.TextAlignment = Resco.Drawing.Alignment.TopLeft;
            _InitialSearchlbl.TextImageRelation = Resco.UIElements.TextImageRelation.ImageBeforeText;
            _InitialSearchlbl.Paint += new UIPaintEventHandler(OnPaint);
            // 
            // _Header
            // 
            _Header.Dock = DockStyle.Top;
            _Header.IsOfflineIconVisible = false;
            _Header.IsBackgroundSyncInProgress = false;
            _Header.Location = new Point(0, 0);
            _Header.Name = "_Header";
            _Header.Size = new Size(238, 36);
            _Header.TabIndex = 6;
            _Header.MainMenuClicked += new Func<List<MNMenuItem>>(OnMainMenuClicked);
            _Header.MainMenuItemClicked += new Action<string>(OnMainMenuItemClicked);
            _Header.CloseClicked += new Action(OnCloseClicked);
            // 
            // ListForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            BackColor = Color.FromArgb(225, 242, 251);
            Controls.Add(_InitialSearchlblPanel);
            Controls.Add(_List);
            Controls.Add(_Toolbar);
            Controls.Add(_Header);
            Name = "ListForm";
            Size = new Size(238, 295);
            _InitialSearchlblPanel.ResumeElementLayout(false);
            ResumeLayout(false);
        }
    }
}
