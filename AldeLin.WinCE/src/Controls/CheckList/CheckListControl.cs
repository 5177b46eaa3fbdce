/*
 * Shows a list of checkable items in a Resco AdvancedList. Items whose Index is -1 are drawn as
 * group headers that never trigger the callback and are left out of AllItems. Init stores the
 * callback and flags, then UpdateList fills the rows, tagging each with its ICheckListItem. Cell
 * clicks, and row selections while the selection template is active, call the callback with the
 * item's Id. Selections made in code set _SelectOnly first, so the next RowSelect event is
 * swallowed instead of reported.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.List;
using AldeLin.Utils;
using Resco.Controls.AdvancedList;
using CellEventArgs = Resco.Controls.AdvancedList.CellEventArgs;

namespace AldeLin.Controls.CheckList
{
    public partial class CheckListControl : MNUserControl, ICheckListView
    {
        /// <summary>
        /// These are the column names for the row mapping; COL_ID_FIRST_LINE matches the column the
        /// designer's text cells read.
        /// </summary>
        private const string COL_ID_CHECKED = "CheckedColId";
        private const string COL_ID_FIRST_LINE = "FirstLineColId";
        private const string COL_ID_SECOND_LINE = "SecondLineColId";
        private const string CELL_ID_CHECK_IMAGE = "checkImageCell";

        private Action<string> _ItemSelectedAction;
        /// <summary>
        /// This flag is set just before the selected row is changed in code, so OnRowSelected can
        /// tell that selection apart from a user's.
        /// </summary>
        private bool _SelectOnly;
        private bool _UseSelectionTemplate;
        private bool _IsShortcutEnabled;

        /// <summary>
        /// Templates end up as 0 = rowTemplateSelectable, 1 = groupTemplate and 2 = the cloned
        /// selection template, and UpdateList refers to them by these indices. _IsShortcutEnabled
        /// is still false at this point, so both check cells get a white background.
        /// </summary>
        public CheckListControl()
        {
            InitializeComponent();
            ApplyScale();
            RowTemplate selectionTemplate = rowTemplateSelectable.Clone();
            selectionTemplate.CellTemplates[0].ForeColor = Color.White;
            selectionTemplate.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            ConfigureCheckCell(selectionTemplate, true);
            _List.Templates.Add(selectionTemplate);
            ConfigureCheckCell(_List.Templates[0], false);

            ApplyColors();
        }

        private void ApplyScale()
        {
            ApplyTemplateScale(rowTemplateSelectable);
            ApplyTemplateTextCellScale(textCell9, FontStyle.Bold);
            imageCell2.Location = GetScaledLocationFromRight(_List.Size.Width, imageCell2.Location);
            imageCell2.Size = GetScaledSize(imageCell2.Size);

            ApplyTemplateScale(groupTemplate);
            ApplyTemplateTextCellScale(textCell10, FontStyle.Bold);
        }

        private void UpdateList(IList<ICheckListItem> items, int? focusedIndex)
        {
            _List.BeginUpdate();
            // The useSelectionTemplate value passed to Init is replaced here by the shortcut flag.
            _UseSelectionTemplate = _IsShortcutEnabled;
            try
            {
                _List.DataRows.Clear();
                var mapping = new Mapping(new[] { COL_ID_FIRST_LINE, COL_ID_SECOND_LINE, COL_ID_CHECKED });
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var isChecked = item.Checked;
                    // Headers use template 1 for both indices; other rows use template 0, with
                    // template 2 as the second index only when the selection template is in use.
                    // The data array follows the mapping order: the text, an empty second line,
                    // then the checked flag.
                    var row = new Row(item.Index == -1 ? 1 : 0, item.Index == -1 ? 1 : _UseSelectionTemplate ? 2 : 0, new object[]  {
                        item.Text,
                        "",
                        isChecked
                    }, mapping)
                    {
                        Tag = item
                    };

                    _List.DataRows.Add(row);
                    // Only the row at focusedIndex is selected, and _SelectOnly keeps that
                    // selection from calling the callback.
                    if (focusedIndex.HasValue && i == focusedIndex.Value)
                    {
                        _SelectOnly = true;
                        _List.SelectedRow = row;
                    }
                }
            }
            finally
            {
                _List.EndUpdate();
            }
        }

        /// <summary>
        /// Replaces the image cell with a CheckCell bound to COL_ID_CHECKED. It copies the original
        /// cell's anchor, alignment, size and location and keeps its name, so later lookups by
        /// CELL_ID_CHECK_IMAGE still find it.
        /// </summary>
        private void ConfigureCheckCell(RowTemplate template, bool selected)
        {
            var origImageCell = (ImageCell) template.CellTemplates[CELL_ID_CHECK_IMAGE];
            var imgCell = new CheckCell(ImageHelper.GetResourceImage("Resources.selected"), null, selected && _IsShortcutEnabled ? GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground) : Color.White);
            imgCell.CellSource.ColumnName = COL_ID_CHECKED;
            imgCell.CellSource.SourceType = CellSourceType.Column;
            imgCell.Name = CELL_ID_CHECK_IMAGE;
            imgCell.Anchor = origImageCell.Anchor;
            imgCell.Alignment = origImageCell.Alignment;
            imgCell.Size = origImageCell.Size;
            imgCell.Location = origImageCell.Location;
            template.CellTemplates[CELL_ID_CHECK_IMAGE] = imgCell;
        }

        private void OnCellClicked(object sender, CellEventArgs e)
        {
            OnItemClicked(e.DataRow);
        }

        private void OnItemClicked(Row row)
        {
            // Header rows are ignored, but any pending _SelectOnly flag is cleared either way.
            if (((ICheckListItem)row.Tag).Index != -1)
            {
                _ItemSelectedAction(((ICheckListItem)row.Tag).Id);
            }
            _SelectOnly = false;
        }

        private void OnRowSelected(object sender, RowEventArgs e)
        {
            // Without the selection template, selecting a row reports nothing; only a cell click
            // does.
            if (_UseSelectionTemplate)
            {
                if (_SelectOnly)
                {
                    _SelectOnly = false;
                    return;
                }

                OnItemClicked(e.DataRow);
            }
        }

        public void Init(Action<string> onItemSelectedAction, IList<ICheckListItem> items, int? focusedIndex, bool useSelectionTemplate, bool isSort, bool isShortcutEnabled)
        {
            _ItemSelectedAction = onItemSelectedAction;
            _UseSelectionTemplate = useSelectionTemplate;
            _IsShortcutEnabled = isShortcutEnabled;
            UpdateList(items, focusedIndex);
        }

        /// <summary>
        /// Builds a new list on each call.
        /// </summary>
        public IList<ICheckListItem> AllItems
        {
            get
            {
                var list = new List<ICheckListItem>();
                foreach (Row row in _List.DataRows)
                {
                    if (((ICheckListItem)row.Tag).Index != -1)
                    {
                        list.Add((ICheckListItem)row.Tag);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// With deselectOthers, every row whose Id matches is checked and all other rows, headers
        /// included, are unchecked. Without it, the first match is toggled and the loop stops. Both
        /// the item and the row cell are updated.
        /// </summary>
        public void CheckItem(string id, bool deselectOthers)
        {
            ICheckListItem item;
            foreach (Row row in _List.DataRows)
            {
                item = (ICheckListItem)row.Tag;
                    if (item.Id == id)
                    {
                    item.Checked = deselectOthers || !item.Checked;
                    row[COL_ID_CHECKED] = item.Checked;

                    if (!deselectOthers) break;
                }
                else if (deselectOthers)
                {
                    row[COL_ID_CHECKED] = false;
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// The index counts all data rows, headers included. Nothing happens when shortcuts are
        /// enabled.
        /// </summary>
        public void SetRowFocus(int index)
        {
            if (!_IsShortcutEnabled)
            {
                _SelectOnly = true;
                _List.SelectedRow = _List.DataRows[index];
            }
        }

        private void OnCustomizeCell(object sender, CustomizeCellEventArgs e)
        {
            if (e.Cell is TextCell)
            {
                // Narrows each text cell so it ends before the check image. For example, a
                // 240-wide list with a 15-wide check cell and Scale 1 leaves 225 pixels for text.
                e.Cell.Bounds = new Rectangle(e.Cell.Bounds.X, e.Cell.Bounds.Y, _List.Width - _List.Templates[0].CellTemplates[CELL_ID_CHECK_IMAGE].Bounds.Width * Scale, e.Cell.Bounds.Height);
            }
        }

        private void ApplyColors()
        {
            textCell9.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);

            groupTemplate.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            textCell10.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Dropping the callback means the control no longer holds the caller's delegate after
            // being destroyed.
            _ItemSelectedAction = null;
        }
    }
}
