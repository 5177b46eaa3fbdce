/*
 * Shows the home menu as a single Resco AdvancedList and forwards item clicks to the controller.
 * Init hands over the click and loaded callbacks, then SetItems passes the groups; SetItems and
 * ShowRowChanges both rebuild every row through FillList, which tags each row with its group or
 * item so OnCellClicked can get it back. OnListPaint fires the loaded callback on the list's first
 * paint, and Destroy drops the click callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Controls;
using AldeLin.Style;
using AldeLin.Utils.BackgroundWorkHelper;
using Resco.Controls.AdvancedList;

namespace AldeLin.Home
{
    /// <summary>
    /// The home menu: one list with a title row for each visible group followed by a row for each
    /// of its items. Clicking an item row opens its page through the controller; group rows do
    /// nothing.
    /// </summary>
    public class HomeForm : PageUserControl, IHomeView
    {
        private const string COL_ID_TITLE = "TitleColId";

        private HeaderControl _Header;
        private AdvancedList _List;
        private RowTemplate _GroupTemplate;
        private RowTemplate _ItemTemplate;
        private Action<HomeItemRow, bool> _OnItemClicked;
        /// <summary>
        /// Null until SetItems; FillList does nothing while it is null.
        /// </summary>
        private List<HomeGroupItemRow> _Items;
        /// <summary>
        /// Paint repeats on every redraw, so this flag limits the loaded callback to the first one.
        /// </summary>
        private bool _FirstPaint = true;

        public HomeForm()
        {
            InitializeComponent();
        }

        protected override HeaderControl GetHeaderControl()
        {
            return _Header;
        }

        #region IHomeView

        public void Init(Action<HomeItemRow, bool> onItemClicked, Action<bool, HomeGroupItemRow> onGroupViewOpenedClosed, Action onLoaded, HomePageStyle homeStyle)
        {
            // Only the click and loaded callbacks are kept; the loaded one goes to
            // SetOnLoadedDelegate and is fired from OnListPaint.
            _OnItemClicked = onItemClicked;
            SetOnLoadedDelegate(onLoaded);
        }

        public void SetItems(List<HomeGroupItemRow> items)
        {
            _Items = items;
            FillList();
        }

        /// <summary>
        /// Any change to the groups or their items rebuilds the list from the rows.
        /// </summary>
        public void ShowRowChanges(HomeGroupItemRowAction? action, Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> groupRowChanges,
            HomeItemRowAction? homeAction, Dictionary<HomeRowId, List<HomeItemRowProperty>> rowChanges)
        {
            FillList();
        }

        #endregion

        private void FillList()
        {
            if (_Items == null)
            {
                return;
            }
            var mapping = new Mapping(new[] { COL_ID_TITLE });
            // BeginUpdate holds off redraws while every row is replaced; the finally makes
            // EndUpdate run even if adding a row throws, so the list is not left frozen.
            _List.BeginUpdate();
            try
            {
                _List.DataRows.Clear();
                foreach (var group in _Items)
                {
                    // A hidden group skips its own items too, since the continue comes before the
                    // inner loop.
                    if (!group.IsVisible)
                    {
                        continue;
                    }
                    // The 0s pick _GroupTemplate, the first of _List.Templates, and the one value
                    // fills the mapped column that the cell reads; a null title shows empty,
                    // others are upper-cased, so "Sales" shows "SALES".
                    _List.DataRows.Add(new Row(0, 0, new object[] { (group.Title ?? string.Empty).ToUpper() }, mapping) { Tag = group });
                    foreach (var item in group)
                    {
                        _List.DataRows.Add(new Row(1, 1, new object[] { item.Title }, mapping) { Tag = item });
                    }
                }
            }
            finally
            {
                _List.EndUpdate();
            }
        }

        private void OnCellClicked(object sender, CellEventArgs e)
        {
            // Group rows carry the group as Tag, so the callback runs only for a HomeItemRow tag
            // while a callback is set.
            var item = e.DataRow.Tag as HomeItemRow;
            if (item != null && _OnItemClicked != null)
            {
                _OnItemClicked(item, true);
            }
        }

        /// <summary>
        /// OnLoaded runs once, on the first paint of the list, when the page is on screen.
        /// </summary>
        private void OnListPaint(object sender, PaintEventArgs e)
        {
            if (_FirstPaint)
            {
                _FirstPaint = false;
                OnLoaded();
            }
        }

        public override void Destroy()
        {
            _OnItemClicked = null;
            _Header.Destroy();
            base.Destroy();
        }

        private static TextCell CreateTextCell(System.Drawing.FontStyle style)
        {
            var cell = new TextCell();
            cell.CellSource.ColumnName = COL_ID_TITLE;
            cell.ForeColor = Color.Black;
            cell.SelectedForeColor = Color.Black;
            // With a top of 5 and a height of 16, the text sits in the 26-pixel rows with 5 pixels
            // above and below (5 + 16 + 5 = 26).
            cell.Location = new Point(5, 5);
            cell.Size = new Size(-1, 16);
            cell.TextFont = new Font("Tahoma", 8F, style);
            return cell;
        }

        private void InitializeComponent()
        {
            _Header = new HeaderControl();
            _List = new AdvancedList();
            _GroupTemplate = new RowTemplate();
            _ItemTemplate = new RowTemplate();
            SuspendLayout();

            _Header.Dock = DockStyle.Top;
            // the home page's title bar has the menu and close buttons of every page; its close button asks whether
            // to log out (the first page's back key)
            _Header.IsOfflineIconVisible = false;
            _Header.IsBackgroundSyncInProgress = false;
            _Header.CloseClicked += OnCloseClicked;
            _Header.Name = "_Header";
            _Header.Size = new Size(238, 36);
            _Header.MainMenuClicked += new Func<List<MNMenuItem>>(OnMainMenuClicked);
            _Header.MainMenuItemClicked += new Action<string>(OnMainMenuItemClicked);

            _GroupTemplate.BackColor = Color.FromArgb(225, 242, 251);
            _GroupTemplate.CellTemplates.Add(CreateTextCell(System.Drawing.FontStyle.Bold));
            _GroupTemplate.Height = 26;
            _GroupTemplate.Name = "GroupTemplate";

            _ItemTemplate.BackColor = Color.White;
            _ItemTemplate.CellTemplates.Add(CreateTextCell(System.Drawing.FontStyle.Regular));
            _ItemTemplate.Height = 26;
            _ItemTemplate.Name = "ItemTemplate";

            _List.AutoSelectRow = false;
            _List.BackColor = Color.White;
            _List.Dock = DockStyle.Fill;
            _List.Name = "_List";
            _List.Templates.Add(_GroupTemplate);
            _List.Templates.Add(_ItemTemplate);
            _List.TouchScrolling = true;
            _List.CellClick += OnCellClicked;
            _List.Paint += OnListPaint;

            Controls.Add(_List);
            Controls.Add(_Header);
            Name = "HomeForm";
            Size = new Size(238, 295);
            ResumeLayout(false);
        }
    }
}
