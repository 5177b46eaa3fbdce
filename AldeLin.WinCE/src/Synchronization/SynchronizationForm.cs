/*
 * Shows the sync change log as a scrolling list and hands user actions back through delegates. A
 * caller first runs Init, then passes the entries to the one-argument SetChangeLogItems, which
 * keeps them in _Items and builds one row per entry. ApplyChangelogTemplate picks each row's
 * template from the entry's status, so row i always reflects items[i]. Later updates rebuild
 * single rows or ranges in place, either from a list given to the three-argument overload or from
 * _Items through ShowRowChanges, so the full list must have been set first. A clicked row's Tag is
 * passed to the click delegate, toolbar calls go straight to _Toolbar, and Destroy drops the click
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Utils;
using Resco.Controls.AdvancedList;
using AldeLin.Offline;
using AldeLin.Controls;
using Resco.UIElements.Controls;
using Resco.UIElements;
using Resco.Drawing;
using AldeLin.Database;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;

namespace AldeLin.Synchronization
{
    /// <summary>
    /// Screen listing change-log entries, one row per entry, with a status icon, two text lines
    /// and, for errors and warnings, a third line of error text. It swaps the list for a progress
    /// panel while a background sync runs.
    /// </summary>
    public class SynchronizationForm : UserControlWithProgressBase, ISynchronizationView
    {
        /// <summary>
        /// Set by Init or SetItemClicked and cleared by Destroy. OnCellClicked calls it with the
        /// clicked row's entry.
        /// </summary>
        private Action<VisibleChangeLogItemRow> _ItemClicked = null;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds one data row per entry, in the order of the list last set, so data row i matches
        /// items[i].
        /// </summary>
        private Resco.Controls.AdvancedList.AdvancedList _List;
        /// <summary>
        /// Image n must match template n in _List.Templates, so the constructor fills it in that
        /// exact order.
        /// </summary>
        private System.Windows.Forms.ImageList _ImageList;
        /// <summary>
        /// Template index 0. The templates at indices 0, 1, 3, 5, 6 and 8 are 32 high, with an icon
        /// and two 16-high text lines.
        /// </summary>
        private Resco.Controls.AdvancedList.RowTemplate notSynchronizedRowTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell1;
        private Resco.Controls.AdvancedList.TextCell textCell2;
        private Resco.Controls.AdvancedList.RowTemplate dismissedRowTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell3;
        private Resco.Controls.AdvancedList.TextCell textCell4;
        /// <summary>
        /// Template index 2. Error and warning templates are 48 high, because a third text cell
        /// bound to ErrorColId sits at y 32.
        /// </summary>
        private Resco.Controls.AdvancedList.RowTemplate errorRowTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell5;
        private Resco.Controls.AdvancedList.TextCell textCell6;
        private Resco.Controls.AdvancedList.RowTemplate synchronizedRowTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell7;
        private Resco.Controls.AdvancedList.TextCell textCell8;
        private Resco.Controls.AdvancedList.RowTemplate warningRowTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell9;
        private Resco.Controls.AdvancedList.TextCell textCell10;
        private Resco.Controls.AdvancedList.TextCell textCell11;
        private Resco.Controls.AdvancedList.TextCell textCell12;
        /// <summary>
        /// Templates 5 to 9 repeat 0 to 4 cell for cell and differ only in their server icons.
        /// </summary>
        private Resco.Controls.AdvancedList.RowTemplate notSynchronizedRowServerTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell1Server;
        private Resco.Controls.AdvancedList.TextCell textCell2Server;
        private Resco.Controls.AdvancedList.RowTemplate dismissedRowServerTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell3Server;
        private Resco.Controls.AdvancedList.TextCell textCell4Server;
        private Resco.Controls.AdvancedList.RowTemplate errorRowServerTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell5Server;
        private Resco.Controls.AdvancedList.TextCell textCell6Server;
        private Resco.Controls.AdvancedList.RowTemplate synchronizedRowServerTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell7Server;
        private Resco.Controls.AdvancedList.TextCell textCell8Server;
        private Resco.Controls.AdvancedList.RowTemplate warningRowServerTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell9Server;
        private Resco.Controls.AdvancedList.TextCell textCell10Server;
        private Resco.Controls.AdvancedList.TextCell textCell11Server;
        private Resco.Controls.AdvancedList.TextCell textCell12Server;
        /// <summary>
        /// Returned by GetHeaderControl and destroyed together with this control in Destroy.
        /// </summary>
        protected AldeLin.Controls.HeaderControl _Header;
        /// <summary>
        /// Each button cell draws its template's 32 x 32 status icon at x 0. In the 48-high
        /// templates, buttonCell3 and buttonCell5 (and their server twins) sit at y 8, which
        /// centres them: (48 - 32) / 2 = 8.
        /// </summary>
        private Resco.Controls.AdvancedList.ButtonCell buttonCell1;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell2;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell3;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell4;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell5;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell1Server;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell2Server;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell3Server;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell4Server;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell5Server;
        private AldeLin.Controls.CustomToolbar _Toolbar;
        private Resco.UIElements.UILabel _LblBackgroundSyncProgressText;
        /// <summary>
        /// Occupies the same area as _List. SetBackgroundSyncInProgress shows one of the two and
        /// hides the other.
        /// </summary>
        private Resco.UIElements.Controls.UIElementPanelControl _BackgroundSyncProgressPanel;
        private Resco.UIElements.UILabel _LblBackgroundSyncInProgress;
        /// <summary>
        /// Cleared on the first paint of _List, so OnLoaded runs only once for the life of the
        /// control.
        /// </summary>
        private bool _FirstPaint = true;

        /// <summary>
        /// The images are loaded before ApplyColors and ApplyScale run, so that scaling sets
        /// ImageSize on an already filled list.
        /// </summary>
        public SynchronizationForm()
        {
            // Must run first, because every later step reads the cells, templates and image list
            // it creates.
            InitializeComponent();

            ApplyResources();
            // Clears the image list and refills it in the same order as the templates in
            // _List.Templates, so image n belongs to template n.
            _ImageList.Images.Clear();
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_notsynchronized"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_dismissed"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_error"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_ok"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_warning"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_notsynchronized_svr"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_dismissed_svr"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_error_svr"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_ok_svr"));
            _ImageList.Images.Add(ImageHelper.GetResourceImage("Resources.syn_warning_svr"));

            // Runs after InitializeComponent so that the theme colours replace the designer
            // colours rather than being overwritten by them.
            ApplyColors();
            ApplyScale();
        }

        /// <summary>
        /// Scales every template, cell and control for the device. Bold and regular are given per
        /// cell so that first lines stay bold after scaling.
        /// </summary>
        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(_Header);
            MNUserControl.ApplyLayout(_Toolbar);
            MNUserControl.ApplyLayout(_List);
            // Each template is scaled first, then its own text cells. The first line of every
            // template gets Bold and the other lines get Regular.
            MNUserControl.ApplyTemplateScale(notSynchronizedRowTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell1, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell2, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(dismissedRowTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell3, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell4, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(errorRowTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell5, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell6, FontStyle.Regular);
            MNUserControl.ApplyTemplateTextCellScale(textCell11, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(synchronizedRowTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell7, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell8, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(warningRowTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell9, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell10, FontStyle.Regular);
            MNUserControl.ApplyTemplateTextCellScale(textCell12, FontStyle.Regular);

            MNUserControl.ApplyTemplateScale(notSynchronizedRowServerTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell1Server, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell2Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(dismissedRowServerTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell3Server, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell4Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(errorRowServerTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell5Server, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell6Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateTextCellScale(textCell11Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(synchronizedRowServerTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell7Server, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell8Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateScale(warningRowServerTemplate);
            MNUserControl.ApplyTemplateTextCellScale(textCell9Server, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(textCell10Server, FontStyle.Regular);
            MNUserControl.ApplyTemplateTextCellScale(textCell12Server, FontStyle.Regular);

            // Icons follow the device scale. A Scale of 2 gives 128 x 128 images.
            _ImageList.ImageSize = new Size(64 * MNUserControl.Scale, 64 * MNUserControl.Scale);

            MNUserControl.ApplyLayout(_Header);
            // Button cells are scaled separately from text cells, one call per template, with the
            // five server cells after the five local ones.
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell1);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell2);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell3);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell4);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell5);

            MNUserControl.ApplyTemplateButtonCellScale(buttonCell1Server);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell2Server);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell3Server);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell4Server);
            MNUserControl.ApplyTemplateButtonCellScale(buttonCell5Server);
            // These labels live inside the progress panel, so they are laid out here even while
            // the panel is hidden.
            MNUserControl.ApplyLayout(_LblBackgroundSyncProgressText);
            MNUserControl.ApplyLayout(_LblBackgroundSyncInProgress);
        }

        /// <summary>
        /// Runs OnLoaded once, on the first paint of the list. By then the control is on screen and
        /// laid out.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            // Paint fires on every redraw, so without this flag OnLoaded would run again on each
            // repaint of the list.
            if (_FirstPaint)
            {
                // The flag is cleared before OnLoaded runs, so a repaint triggered inside OnLoaded
                // cannot call it a second time.
                _FirstPaint = false;
                OnLoaded();
            }
        }

        #region ISynchronizationView Members

        /// <summary>
        /// Only the toolbar delegate, the click delegate and the loaded delegate are stored.
        /// Because OnLoaded fires on the first paint, Init should run before the list is first
        /// shown.
        /// </summary>
        public void Init(Action<string, MNRect, bool?> toolbarDel, Action<VisibleChangeLogItemRow> itemClicked, Action onLoaded, AldeLin.Style.SynchPageStyle synchPageStyle)
        {
            SetToolBarClicked(toolbarDel);
            _ItemClicked = itemClicked;
            SetOnLoadedDelegate(onLoaded);
        }

        /// <summary>
        /// Passing null here makes the next cell click throw in OnCellClicked.
        /// </summary>
        public void SetItemClicked(Action<VisibleChangeLogItemRow> clicked)
        {
            _ItemClicked = clicked;
        }

        /// <summary>
        /// Set only by the one-argument SetChangeLogItems. Until that call runs, it is null and
        /// ShowRowChanges throws when it indexes it.
        /// </summary>
        private IList<VisibleChangeLogItemRow> _Items;

        public void SetChangeLogItems(IList<VisibleChangeLogItemRow> items)
        {
            // Stored before the rebuild, so later partial updates through ShowRowChanges read the
            // same list that the rows were built from.
            _Items = items;
            SetChangeLogItems(items, -1, -1);
        }

        /// <summary>
        /// Each changed row, keyed by its index, is built again from the rows last set.
        /// </summary>
        public void ShowRowChanges(ChangeLogItemAction action, Dictionary<int, List<ChangeLogItemRowProperty>> rowChanges)
        {
            // Each key triggers its own call, with its own BeginUpdate and EndUpdate and its own
            // refresh. Keys 2 and 7, for example, replace rows 2 and 7 one at a time and leave the
            // rest as they are.
            foreach (int index in rowChanges.Keys)
            {
                SetChangeLogItems(_Items, index, -1);
            }
        }

        /// <summary>
        /// The toolbar is laid out with the page, so there is nothing to do when it shows.
        /// </summary>
        public void HandleToolbarShow()
        {
        }

        /// <summary>
        /// Index -1 rebuilds the whole list from items. Otherwise rows firstItemInChunk to index,
        /// both included, are replaced in place. For example, firstItemInChunk 3 and index 5
        /// replace rows 3, 4 and 5. A firstItemInChunk of -1 replaces only row index. Every index
        /// used must exist both in items and in _List.DataRows.
        /// </summary>
        public void SetChangeLogItems(IList<VisibleChangeLogItemRow> items, int index, int firstItemInChunk)
        {
            // Batches the row changes so that the list is not redrawn for each single row added or
            // replaced.
            _List.BeginUpdate();
            try
            {
                // These column ids must match the CellSource.ColumnName values set on the text
                // cells, or the cells stay empty.
                var normalColMapping = new Mapping("FirstLineColId", "SecondLineColId");
                // Adds a third column so the error text reaches the ErrorColId cell of the 48-high
                // templates.
                var errorColMapping = new Mapping("FirstLineColId", "SecondLineColId", "ErrorColId");
                if (index == -1)
                {
                    // A full rebuild starts from an empty list, so rows from an earlier list
                    // cannot remain past the new count.
                    _List.DataRows.Clear();
                    foreach (var item in items)
                    {
                        int rowTemplateIndex;
                        Mapping colMapping;
                        string[] values;
                        ApplyChangelogTemplate(normalColMapping, errorColMapping, item, out rowTemplateIndex, out colMapping,
                                               out values);
                        // The same template index is passed as both the normal and the selected
                        // template, so a row looks the same when it is selected. Tag keeps the
                        // entry for OnCellClicked.
                        _List.DataRows.Add(new Row(rowTemplateIndex, rowTemplateIndex, values, colMapping)
                                               {
                                                   Tag = item
                                               });
                    }
                }
                else
                {
                    // In the chunk case, the loop runs from firstItemInChunk up to index. If
                    // firstItemInChunk is greater than index, no row is replaced, but the list is
                    // still refreshed.
                    if (firstItemInChunk != -1)
                    {
                        //Update multiple items from chunk
                        for (int i = firstItemInChunk; i <= index; i++)
                        {
                            // Each item in the range is rebuilt from the items passed in, not from
                            // _Items.
                            UpdateChangeLogItem(items[i], normalColMapping, errorColMapping, i);
                        }

                        // Invalidate and Refresh redraw the replaced rows at once, instead of
                        // waiting for the next paint.
                        _List.Invalidate();
                        _List.Refresh();
                        // The early return still runs EndUpdate through the finally block.
                        return;
                    }

                    //Update single item
                    UpdateChangeLogItem(items[index], normalColMapping, errorColMapping, index);
                    // The single-row path refreshes in the same way as the chunk path.
                    _List.Invalidate();
                    _List.Refresh();
                }
            }
            finally
            {
                // Runs on every exit, including the early return and any exception from an index
                // out of range, so the list always leaves update mode.
                _List.EndUpdate();
            }
        }

        /// <summary>
        /// Builds a new row and replaces row i outright, so the row's Tag always points at the
        /// current item.
        /// </summary>
        private void UpdateChangeLogItem(VisibleChangeLogItemRow item, Mapping normalColMapping, Mapping errorColMapping, int i)
        {
            int rowTemplateIndex;
            Mapping colMapping;
            string[] values;
            ApplyChangelogTemplate(normalColMapping, errorColMapping, item, out rowTemplateIndex,
                                   out colMapping, out values);
            var row = new Row(rowTemplateIndex, rowTemplateIndex, values, colMapping)
                          {
                              Tag = item
                          };
            // Replacing the row, not editing its cells, also lets the template change, for example
            // from not synchronized (0) to synchronized (3). Index i must already exist in
            // DataRows.
            _List.DataRows[i] = row;
        }

        /// <summary>
        /// Picks the row template, column mapping and cell values for one entry. The template index
        /// is a position in _List.Templates: 0 not synchronized, 1 dismissed, 2 error, 3
        /// synchronized, 4 warning, and 5 to 9 the same five for server entries.
        /// </summary>
        private static void ApplyChangelogTemplate(Mapping normalColMapping, Mapping errorColMapping, VisibleChangeLogItemRow item, out int rowTemplateIndex, out Mapping colMapping, out string[] values)
        {
            // The default applies to any status not listed below, including an entry flagged
            // IsErrorOrWarning whose status is none of the four error or warning values; that
            // entry keeps index 0.
            rowTemplateIndex = 0;
            // Error and warning entries get three values, so ErrorColId is filled. Only the
            // 48-high templates (2, 4, 7, 9) have a cell bound to that column.
            if (item.IsErrorOrWarning)
            {
                // Trace: SynchWarningServer skips the first three tests, sets index 9, and returns
                // FirstLine, SecondLine and ErrorText with the three-column mapping.
                if (item.Status == CLStatus.SynchError)
                {
                    rowTemplateIndex = 2;
                }
                else if (item.Status == CLStatus.SynchWarning)
                {
                    rowTemplateIndex = 4;
                }
                else if (item.Status == CLStatus.SynchErrorServer)
                {
                    rowTemplateIndex = 7;
                }
                else if (item.Status == CLStatus.SynchWarningServer)
                {
                    rowTemplateIndex = 9;
                }

                // This return skips the two-column path below, so error and warning rows always
                // get three values.
                colMapping = errorColMapping;
                values = new[] { item.FirstLine, item.SecondLine, item.ErrorText };
                return;
            }

            // Trace: SynchDismissedServer falls through to index 6 and gets two values with the
            // two-column mapping.
            if (item.Status == CLStatus.NotSynchronized)
            {
                rowTemplateIndex = 0;
            }
            else if (item.Status == CLStatus.SynchDismissed)
            {
                rowTemplateIndex = 1;
            }
            else if (item.Status == CLStatus.Synchronized)
            {
                rowTemplateIndex = 3;
            }
            else if (item.Status == CLStatus.NotSynchronizedServer)
            {
                rowTemplateIndex = 5;
            }
            else if (item.Status == CLStatus.SynchDismissedServer)
            {
                rowTemplateIndex = 6;
            }
            else if (item.Status == CLStatus.SynchronizedServer)
            {
                rowTemplateIndex = 8;
            }

            // Two values with two column ids. The ErrorColId column does not exist here, which
            // matches the 32-high templates, as none of them has an error cell.
            colMapping = normalColMapping;
            values = new[] { item.FirstLine, item.SecondLine };
        }

        /// <summary>
        /// pos is a data row index, the same index used by SetChangeLogItems.
        /// </summary>
        public void ScrollTo(int pos)
        {
            _List.EnsureVisible(pos);
        }
        #endregion

        /// <summary>
        /// Gives the base class the header docked at the top of this control.
        /// </summary>
        protected override HeaderControl GetHeaderControl()
        {
            return _Header;
        }

        /// <summary>
        /// Tag holds the VisibleChangeLogItemRow set when the row was built. Before SetItemClicked is
        /// called, or after Destroy, _ItemClicked is null and this call throws.
        /// </summary>
        private void OnCellClicked(object sender, CellEventArgs e)
        {
            // The cast holds because every row is built with a VisibleChangeLogItemRow in its Tag.
            // Clicks on both the icon and the text cells of a row arrive here.
            _ItemClicked((VisibleChangeLogItemRow)e.DataRow.Tag);
        }

        /// <summary>
        /// Replaces the designer colours on the first-line cells with the theme's title colour, for
        /// both the normal and the selected state. Second-line and error cells keep their designer
        /// colours.
        /// </summary>
        private void ApplyColors()
        {
            // Only the bold first-line cells of all ten templates are recoloured. Setting
            // SelectedForeColor to the same value keeps a selected row's title the same colour as
            // an unselected one.
            textCell1.ForeColor = textCell1.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell3.ForeColor = textCell3.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell5.ForeColor = textCell5.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell7.ForeColor = textCell7.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell9.ForeColor = textCell9.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            // Replaces the background colour set in InitializeComponent with the theme's window
            // colour.
            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            textCell1Server.ForeColor = textCell1Server.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell3Server.ForeColor = textCell3Server.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell5Server.ForeColor = textCell5Server.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell7Server.ForeColor = textCell7Server.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
            textCell9Server.ForeColor = textCell9Server.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarBackground);
        }

        #region ISynchronizationView Members


        /// <summary>
        /// The toolbar methods below pass their arguments to _Toolbar unchanged.
        /// </summary>
        public void SetToolBarClicked(Action<string, MNRect, bool?> del)
        {
            _Toolbar.SetToolBarClicked(del);
        }

        public void SetToolBarItems(IList<MNMenuItem> items)
        {
            _Toolbar.SetToolBarItems(items);
        }

        public void SetToolbarItemImage(string id, string imageNameOrPath)
        {
            _Toolbar.SetToolbarItemImage(id, imageNameOrPath);
        }

        /// <summary>
        /// The list and the progress panel cover the same area, so exactly one of them is shown at
        /// a time.
        /// </summary>
        public void SetBackgroundSyncInProgress(bool inProgress)
        {
            // Setting both flags together keeps exactly one of the two visible. Passing false
            // brings the list back as it was, because its rows are not touched.
            _List.Visible = !inProgress;
            _BackgroundSyncProgressPanel.Visible = inProgress;
        }

        public void SetBackgroundSyncProgress(string progressText)
        {
            // Only the progress text changes. The fixed label above it keeps its designer text.
            _LblBackgroundSyncProgressText.Text = progressText;
        }

        #endregion

        /// <summary>
        /// Dropping the click callback lets the presenter behind it be collected while this control
        /// still exists.
        /// </summary>
        public override void Destroy()
        {
            // The base class is torn down first. Then the click delegate and the header are
            // released.
            base.Destroy();
            _ItemClicked = null;
            _Header.Destroy();
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are disposed only when disposing is true, meaning Dispose was
            // called in code and not by the finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the _List.Templates.Add calls fixes the template indices used by
        /// ApplyChangelogTemplate and the image order in the constructor. Reordering them breaks
        /// both.
        /// </summary>
        private void InitializeComponent()
        {
            this._Toolbar = new AldeLin.Controls.CustomToolbar();
            this._List = new Resco.Controls.AdvancedList.AdvancedList();
            this.notSynchronizedRowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell1 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell2 = new Resco.Controls.AdvancedList.TextCell();
            this.dismissedRowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell3 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell4 = new Resco.Controls.AdvancedList.TextCell();
            this.errorRowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell5 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell6 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell11 = new Resco.Controls.AdvancedList.TextCell();
            this.synchronizedRowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell7 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell8 = new Resco.Controls.AdvancedList.TextCell();
            this.warningRowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell9 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell10 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell12 = new Resco.Controls.AdvancedList.TextCell();
            this.notSynchronizedRowServerTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell1Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell2Server = new Resco.Controls.AdvancedList.TextCell();
            this.dismissedRowServerTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell3Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell4Server = new Resco.Controls.AdvancedList.TextCell();
            this.errorRowServerTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell5Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell6Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell11Server = new Resco.Controls.AdvancedList.TextCell();
            this.synchronizedRowServerTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell7Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell8Server = new Resco.Controls.AdvancedList.TextCell();
            this.warningRowServerTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell9Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell10Server = new Resco.Controls.AdvancedList.TextCell();
            this.textCell12Server = new Resco.Controls.AdvancedList.TextCell();
            this._ImageList = new System.Windows.Forms.ImageList();
            this._Header = new AldeLin.Controls.HeaderControl();
            this.buttonCell1 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell2 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell3 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell4 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell5 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell1Server = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell2Server = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell3Server = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell4Server = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell5Server = new Resco.Controls.AdvancedList.ButtonCell();
            this._LblBackgroundSyncProgressText = new Resco.UIElements.UILabel();
            this._BackgroundSyncProgressPanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._LblBackgroundSyncInProgress = new Resco.UIElements.UILabel();
            this._BackgroundSyncProgressPanel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _Toolbar
            // 
            this._Toolbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._Toolbar.Location = new System.Drawing.Point(0, 250);
            this._Toolbar.MaximumItemPerRow = 4;
            this._Toolbar.Name = "_Toolbar";
            this._Toolbar.Size = new System.Drawing.Size(238, 45);
            this._Toolbar.TabIndex = 52;
            // 
            // _List
            // 
            this._List.AutoSelectRow = false;
            this._List.BackColor = System.Drawing.Color.White;
            this._List.DataRows.Clear();
            this._List.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(171)))), ((int)(((byte)(171)))));
            this._List.Location = new System.Drawing.Point(0, 36);
            this._List.Name = "_List";
            this._List.Size = new System.Drawing.Size(238, 214);
            this._List.TabIndex = 51;
            this._List.Templates.Add(this.notSynchronizedRowTemplate);
            this._List.Templates.Add(this.dismissedRowTemplate);
            this._List.Templates.Add(this.errorRowTemplate);
            this._List.Templates.Add(this.synchronizedRowTemplate);
            this._List.Templates.Add(this.warningRowTemplate);
            this._List.Templates.Add(this.notSynchronizedRowServerTemplate);
            this._List.Templates.Add(this.dismissedRowServerTemplate);
            this._List.Templates.Add(this.errorRowServerTemplate);
            this._List.Templates.Add(this.synchronizedRowServerTemplate);
            this._List.Templates.Add(this.warningRowServerTemplate);
            this._List.TouchScrolling = true;
            this._List.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._List.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.OnCellClicked);
            this._List.Paint += new PaintEventHandler(this.OnPaint);
            // 
            // notSynchronizedRowTemplate
            // 
            this.notSynchronizedRowTemplate.BackColor = System.Drawing.Color.White;
            this.notSynchronizedRowTemplate.CellTemplates.Add(this.buttonCell1);
            this.notSynchronizedRowTemplate.CellTemplates.Add(this.textCell1);
            this.notSynchronizedRowTemplate.CellTemplates.Add(this.textCell2);
            this.notSynchronizedRowTemplate.ForeColor = System.Drawing.Color.Black;
            this.notSynchronizedRowTemplate.Height = 32;
            this.notSynchronizedRowTemplate.Name = "notSynchronizedRowTemplate";
            // 
            // textCell1
            // 
            this.textCell1.CellSource.ColumnName = "FirstLineColId";
            this.textCell1.DesignName = "textCell1";
            this.textCell1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell1.Location = new System.Drawing.Point(36, 0);
            this.textCell1.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell1.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell1.Size = new System.Drawing.Size(-1, 16);
            this.textCell1.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell2
            // 
            this.textCell2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell2.CellSource.ColumnName = "SecondLineColId";
            this.textCell2.DesignName = "textCell2";
            this.textCell2.Location = new System.Drawing.Point(36, 16);
            this.textCell2.Size = new System.Drawing.Size(-1, 16);
            // 
            // dismissedRowTemplate
            // 
            this.dismissedRowTemplate.BackColor = System.Drawing.Color.White;
            this.dismissedRowTemplate.CellTemplates.Add(this.buttonCell2);
            this.dismissedRowTemplate.CellTemplates.Add(this.textCell3);
            this.dismissedRowTemplate.CellTemplates.Add(this.textCell4);
            this.dismissedRowTemplate.ForeColor = System.Drawing.Color.Black;
            this.dismissedRowTemplate.Height = 32;
            this.dismissedRowTemplate.Name = "dismissedRowTemplate";
            // 
            // textCell3
            // 
            this.textCell3.CellSource.ColumnName = "FirstLineColId";
            this.textCell3.DesignName = "textCell3";
            this.textCell3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell3.Location = new System.Drawing.Point(36, 0);
            this.textCell3.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell3.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell3.Size = new System.Drawing.Size(-1, 16);
            this.textCell3.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell4
            // 
            this.textCell4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell4.CellSource.ColumnName = "SecondLineColId";
            this.textCell4.DesignName = "textCell4";
            this.textCell4.Location = new System.Drawing.Point(36, 16);
            this.textCell4.Size = new System.Drawing.Size(-1, 16);
            // 
            // errorRowTemplate
            // 
            this.errorRowTemplate.BackColor = System.Drawing.Color.White;
            this.errorRowTemplate.CellTemplates.Add(this.buttonCell3);
            this.errorRowTemplate.CellTemplates.Add(this.textCell5);
            this.errorRowTemplate.CellTemplates.Add(this.textCell6);
            this.errorRowTemplate.CellTemplates.Add(this.textCell11);
            this.errorRowTemplate.ForeColor = System.Drawing.Color.Black;
            this.errorRowTemplate.Height = 48;
            this.errorRowTemplate.Name = "errorRowTemplate";
            // 
            // textCell5
            // 
            this.textCell5.CellSource.ColumnName = "FirstLineColId";
            this.textCell5.DesignName = "textCell5";
            this.textCell5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell5.Location = new System.Drawing.Point(36, 0);
            this.textCell5.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell5.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell5.Size = new System.Drawing.Size(-1, 16);
            this.textCell5.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell6
            // 
            this.textCell6.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell6.CellSource.ColumnName = "SecondLineColId";
            this.textCell6.DesignName = "textCell6";
            this.textCell6.Location = new System.Drawing.Point(36, 16);
            this.textCell6.Size = new System.Drawing.Size(-1, 16);
            // 
            // textCell11
            // 
            this.textCell11.CellSource.ColumnName = "ErrorColId";
            this.textCell11.DesignName = "textCell11";
            this.textCell11.ForeColor = System.Drawing.Color.Maroon;
            this.textCell11.Location = new System.Drawing.Point(36, 32);
            this.textCell11.Size = new System.Drawing.Size(-1, 16);
            // 
            // synchronizedRowTemplate
            // 
            this.synchronizedRowTemplate.BackColor = System.Drawing.Color.White;
            this.synchronizedRowTemplate.CellTemplates.Add(this.buttonCell4);
            this.synchronizedRowTemplate.CellTemplates.Add(this.textCell7);
            this.synchronizedRowTemplate.CellTemplates.Add(this.textCell8);
            this.synchronizedRowTemplate.ForeColor = System.Drawing.Color.Black;
            this.synchronizedRowTemplate.Height = 32;
            this.synchronizedRowTemplate.Name = "synchronizedRowTemplate";
            // 
            // textCell7
            // 
            this.textCell7.CellSource.ColumnName = "FirstLineColId";
            this.textCell7.DesignName = "textCell7";
            this.textCell7.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell7.Location = new System.Drawing.Point(36, 0);
            this.textCell7.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell7.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell7.Size = new System.Drawing.Size(-1, 16);
            this.textCell7.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell8
            // 
            this.textCell8.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell8.CellSource.ColumnName = "SecondLineColId";
            this.textCell8.DesignName = "textCell8";
            this.textCell8.Location = new System.Drawing.Point(36, 16);
            this.textCell8.Size = new System.Drawing.Size(-1, 16);
            // 
            // warningRowTemplate
            // 
            this.warningRowTemplate.BackColor = System.Drawing.Color.White;
            this.warningRowTemplate.CellTemplates.Add(this.buttonCell5);
            this.warningRowTemplate.CellTemplates.Add(this.textCell9);
            this.warningRowTemplate.CellTemplates.Add(this.textCell10);
            this.warningRowTemplate.CellTemplates.Add(this.textCell12);
            this.warningRowTemplate.ForeColor = System.Drawing.Color.Black;
            this.warningRowTemplate.Height = 48;
            this.warningRowTemplate.Name = "warningRowTemplate";
            // 
            // textCell9
            // 
            this.textCell9.CellSource.ColumnName = "FirstLineColId";
            this.textCell9.DesignName = "textCell9";
            this.textCell9.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell9.Location = new System.Drawing.Point(36, 0);
            this.textCell9.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell9.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell9.Size = new System.Drawing.Size(-1, 16);
            this.textCell9.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell10
            // 
            this.textCell10.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell10.CellSource.ColumnName = "SecondLineColId";
            this.textCell10.DesignName = "textCell10";
            this.textCell10.Location = new System.Drawing.Point(36, 16);
            this.textCell10.Size = new System.Drawing.Size(-1, 16);
            // 
            // textCell12
            // 
            this.textCell12.CellSource.ColumnName = "ErrorColId";
            this.textCell12.DesignName = "textCell12";
            this.textCell12.ForeColor = System.Drawing.Color.Maroon;
            this.textCell12.Location = new System.Drawing.Point(36, 32);
            this.textCell12.Size = new System.Drawing.Size(-1, 16);
            // 
            // notSynchronizedRowServerTemplate
            // 
            this.notSynchronizedRowServerTemplate.BackColor = System.Drawing.Color.White;
            this.notSynchronizedRowServerTemplate.CellTemplates.Add(this.buttonCell1Server);
            this.notSynchronizedRowServerTemplate.CellTemplates.Add(this.textCell1Server);
            this.notSynchronizedRowServerTemplate.CellTemplates.Add(this.textCell2Server);
            this.notSynchronizedRowServerTemplate.ForeColor = System.Drawing.Color.Black;
            this.notSynchronizedRowServerTemplate.Height = 32;
            this.notSynchronizedRowServerTemplate.Name = "notSynchronizedRowServerTemplate";
            // 
            // textCell1Server
            // 
            this.textCell1Server.CellSource.ColumnName = "FirstLineColId";
            this.textCell1Server.DesignName = "textCell1Server";
            this.textCell1Server.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell1Server.Location = new System.Drawing.Point(36, 0);
            this.textCell1Server.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell1Server.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell1Server.Size = new System.Drawing.Size(-1, 16);
            this.textCell1Server.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell2Server
            // 
            this.textCell2Server.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell2Server.CellSource.ColumnName = "SecondLineColId";
            this.textCell2Server.DesignName = "textCell2Server";
            this.textCell2Server.Location = new System.Drawing.Point(36, 16);
            this.textCell2Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // dismissedRowServerTemplate
            // 
            this.dismissedRowServerTemplate.BackColor = System.Drawing.Color.White;
            this.dismissedRowServerTemplate.CellTemplates.Add(this.buttonCell2Server);
            this.dismissedRowServerTemplate.CellTemplates.Add(this.textCell3Server);
            this.dismissedRowServerTemplate.CellTemplates.Add(this.textCell4Server);
            this.dismissedRowServerTemplate.ForeColor = System.Drawing.Color.Black;
            this.dismissedRowServerTemplate.Height = 32;
            this.dismissedRowServerTemplate.Name = "dismissedRowServerTemplate";
            // 
            // textCell3Server
            // 
            this.textCell3Server.CellSource.ColumnName = "FirstLineColId";
            this.textCell3Server.DesignName = "textCell3Server";
            this.textCell3Server.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell3Server.Location = new System.Drawing.Point(36, 0);
            this.textCell3Server.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell3Server.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell3Server.Size = new System.Drawing.Size(-1, 16);
            this.textCell3Server.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell4Server
            // 
            this.textCell4Server.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell4Server.CellSource.ColumnName = "SecondLineColId";
            this.textCell4Server.DesignName = "textCell4Server";
            this.textCell4Server.Location = new System.Drawing.Point(36, 16);
            this.textCell4Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // errorRowServerTemplate
            // 
            this.errorRowServerTemplate.BackColor = System.Drawing.Color.White;
            this.errorRowServerTemplate.CellTemplates.Add(this.buttonCell3Server);
            this.errorRowServerTemplate.CellTemplates.Add(this.textCell5Server);
            this.errorRowServerTemplate.CellTemplates.Add(this.textCell6Server);
            this.errorRowServerTemplate.CellTemplates.Add(this.textCell11Server);
            this.errorRowServerTemplate.ForeColor = System.Drawing.Color.Black;
            this.errorRowServerTemplate.Height = 48;
            this.errorRowServerTemplate.Name = "errorRowServerTemplate";
            // 
            // textCell5Server
            // 
            this.textCell5Server.CellSource.ColumnName = "FirstLineColId";
            this.textCell5Server.DesignName = "textCell5Server";
            this.textCell5Server.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell5Server.Location = new System.Drawing.Point(36, 0);
            this.textCell5Server.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell5Server.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell5Server.Size = new System.Drawing.Size(-1, 16);
            this.textCell5Server.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell6Server
            // 
            this.textCell6Server.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell6Server.CellSource.ColumnName = "SecondLineColId";
            this.textCell6Server.DesignName = "textCell6Server";
            this.textCell6Server.Location = new System.Drawing.Point(36, 16);
            this.textCell6Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // textCell11Server
            // 
            this.textCell11Server.CellSource.ColumnName = "ErrorColId";
            this.textCell11Server.DesignName = "textCell11Server";
            this.textCell11Server.ForeColor = System.Drawing.Color.Maroon;
            this.textCell11Server.Location = new System.Drawing.Point(36, 32);
            this.textCell11Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // synchronizedRowServerTemplate
            // 
            this.synchronizedRowServerTemplate.BackColor = System.Drawing.Color.White;
            this.synchronizedRowServerTemplate.CellTemplates.Add(this.buttonCell4Server);
            this.synchronizedRowServerTemplate.CellTemplates.Add(this.textCell7Server);
            this.synchronizedRowServerTemplate.CellTemplates.Add(this.textCell8Server);
            this.synchronizedRowServerTemplate.ForeColor = System.Drawing.Color.Black;
            this.synchronizedRowServerTemplate.Height = 32;
            this.synchronizedRowServerTemplate.Name = "synchronizedRowServerTemplate";
            // 
            // textCell7Server
            // 
            this.textCell7Server.CellSource.ColumnName = "FirstLineColId";
            this.textCell7Server.DesignName = "textCell7Server";
            this.textCell7Server.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell7Server.Location = new System.Drawing.Point(36, 0);
            this.textCell7Server.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell7Server.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell7Server.Size = new System.Drawing.Size(-1, 16);
            this.textCell7Server.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell8Server
            // 
            this.textCell8Server.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell8Server.CellSource.ColumnName = "SecondLineColId";
            this.textCell8Server.DesignName = "textCell8Server";
            this.textCell8Server.Location = new System.Drawing.Point(36, 16);
            this.textCell8Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // warningRowServerTemplate
            // 
            this.warningRowServerTemplate.BackColor = System.Drawing.Color.White;
            this.warningRowServerTemplate.CellTemplates.Add(this.buttonCell5Server);
            this.warningRowServerTemplate.CellTemplates.Add(this.textCell9Server);
            this.warningRowServerTemplate.CellTemplates.Add(this.textCell10Server);
            this.warningRowServerTemplate.CellTemplates.Add(this.textCell12Server);
            this.warningRowServerTemplate.ForeColor = System.Drawing.Color.Black;
            this.warningRowServerTemplate.Height = 48;
            this.warningRowServerTemplate.Name = "warningRowServerTemplate";
            // 
            // textCell9Server
            // 
            this.textCell9Server.CellSource.ColumnName = "FirstLineColId";
            this.textCell9Server.DesignName = "textCell9Server";
            this.textCell9Server.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell9Server.Location = new System.Drawing.Point(36, 0);
            this.textCell9Server.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell9Server.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell9Server.Size = new System.Drawing.Size(-1, 16);
            this.textCell9Server.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // textCell10Server
            // 
            this.textCell10Server.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textCell10Server.CellSource.ColumnName = "SecondLineColId";
            this.textCell10Server.DesignName = "textCell10Server";
            this.textCell10Server.Location = new System.Drawing.Point(36, 16);
            this.textCell10Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // textCell12Server
            // 
            this.textCell12Server.CellSource.ColumnName = "ErrorColId";
            this.textCell12Server.DesignName = "textCell12Server";
            this.textCell12Server.ForeColor = System.Drawing.Color.Maroon;
            this.textCell12Server.Location = new System.Drawing.Point(36, 32);
            this.textCell12Server.Size = new System.Drawing.Size(-1, 16);
            // 
            // _ImageList
            // 
            this._ImageList.ImageSize = new System.Drawing.Size(64, 64);
            // 
            // _Header
            // 
            this._Header.Dock = System.Windows.Forms.DockStyle.Top;
            this._Header.IsBackgroundSyncInProgress = false;
            this._Header.IsOfflineIconVisible = false;
            this._Header.Location = new System.Drawing.Point(0, 0);
            this._Header.Name = "_Header";
            this._Header.Size = new System.Drawing.Size(238, 36);
            this._Header.TabIndex = 6;
            this._Header.MainMenuClicked += new System.Func<System.Collections.Generic.List<AldeLin.MNMenuItem>>(this.OnMainMenuClicked);
            this._Header.MainMenuItemClicked += new System.Action<string>(this.OnMainMenuItemClicked);
            this._Header.CloseClicked += new System.Action(this.OnCloseClicked);
            // 
            // buttonCell1
            // 
            this.buttonCell1.AutoTransparent = true;
            this.buttonCell1.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell1.CellSource.ConstantData = "0";
            this.buttonCell1.DesignName = "buttonCell1";
            this.buttonCell1.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_notsynchronized");
            this.buttonCell1.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_notsynchronized");
            this.buttonCell1.ImageIndex = 0;
            this.buttonCell1.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_notsynchronized");
            this.buttonCell1.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_notsynchronized");
            this.buttonCell1.Location = new System.Drawing.Point(0, 0);
            this.buttonCell1.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell1.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell1.Selectable = true;
            this.buttonCell1.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell2
            // 
            this.buttonCell2.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell2.DesignName = "buttonCell2";
            this.buttonCell2.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_dismissed");
            this.buttonCell2.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_dismissed");
            this.buttonCell2.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_dismissed");
            this.buttonCell2.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_dismissed");
            this.buttonCell2.Location = new System.Drawing.Point(0, 0);
            this.buttonCell2.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell2.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell2.Selectable = true;
            this.buttonCell2.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell3
            // 
            this.buttonCell3.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell3.DesignName = "buttonCell3";
            this.buttonCell3.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_error");
            this.buttonCell3.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_error");
            this.buttonCell3.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_error");
            this.buttonCell3.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_error");
            this.buttonCell3.Location = new System.Drawing.Point(0, 8);
            this.buttonCell3.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell3.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell3.Selectable = true;
            this.buttonCell3.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell4
            // 
            this.buttonCell4.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell4.DesignName = "buttonCell4";
            this.buttonCell4.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_ok");
            this.buttonCell4.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_ok");
            this.buttonCell4.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_ok");
            this.buttonCell4.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_ok");
            this.buttonCell4.Location = new System.Drawing.Point(0, 0);
            this.buttonCell4.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell4.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell4.Selectable = true;
            this.buttonCell4.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell5
            // 
            this.buttonCell5.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell5.DesignName = "buttonCell5";
            this.buttonCell5.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_warning");
            this.buttonCell5.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_warning");
            this.buttonCell5.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_warning");
            this.buttonCell5.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_warning");
            this.buttonCell5.Location = new System.Drawing.Point(0, 8);
            this.buttonCell5.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell5.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell5.Selectable = true;
            this.buttonCell5.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell1Server
            // 
            this.buttonCell1Server.AutoTransparent = true;
            this.buttonCell1Server.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell1Server.CellSource.ConstantData = "0";
            this.buttonCell1Server.DesignName = "buttonCell1Server";
            this.buttonCell1Server.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_notsynchronized_svr");
            this.buttonCell1Server.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_notsynchronized_svr");
            this.buttonCell1Server.ImageIndex = 0;
            this.buttonCell1Server.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_notsynchronized_svr");
            this.buttonCell1Server.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_notsynchronized_svr");
            this.buttonCell1Server.Location = new System.Drawing.Point(0, 0);
            this.buttonCell1Server.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell1Server.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell1Server.Selectable = true;
            this.buttonCell1Server.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell2Server
            // 
            this.buttonCell2Server.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell2Server.DesignName = "buttonCell2Server";
            this.buttonCell2Server.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_dismissed_svr");
            this.buttonCell2Server.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_dismissed_svr");
            this.buttonCell2Server.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_dismissed_svr");
            this.buttonCell2Server.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_dismissed_svr");
            this.buttonCell2Server.Location = new System.Drawing.Point(0, 0);
            this.buttonCell2Server.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell2Server.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell2Server.Selectable = true;
            this.buttonCell2Server.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell3Server
            // 
            this.buttonCell3Server.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell3Server.DesignName = "buttonCell3Server";
            this.buttonCell3Server.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_error_svr");
            this.buttonCell3Server.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_error_svr");
            this.buttonCell3Server.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_error_svr");
            this.buttonCell3Server.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_error_svr");
            this.buttonCell3Server.Location = new System.Drawing.Point(0, 8);
            this.buttonCell3Server.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell3Server.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell3Server.Selectable = true;
            this.buttonCell3Server.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell4Server
            // 
            this.buttonCell4Server.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell4Server.DesignName = "buttonCell4Server";
            this.buttonCell4Server.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_ok_svr");
            this.buttonCell4Server.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_ok_svr");
            this.buttonCell4Server.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_ok_svr");
            this.buttonCell4Server.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_ok_svr");
            this.buttonCell4Server.Location = new System.Drawing.Point(0, 0);
            this.buttonCell4Server.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell4Server.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell4Server.Selectable = true;
            this.buttonCell4Server.Size = new System.Drawing.Size(32, 32);
            // 
            // buttonCell5Server
            // 
            this.buttonCell5Server.BorderColor = System.Drawing.Color.Transparent;
            this.buttonCell5Server.DesignName = "buttonCell5Server";
            this.buttonCell5Server.ImageDefault = ImageHelper.GetResourceImage("Resources.syn_warning_svr");
            this.buttonCell5Server.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.syn_warning_svr");
            this.buttonCell5Server.ImagePressed = ImageHelper.GetResourceImage("Resources.syn_warning_svr");
            this.buttonCell5Server.ImagePressedVGA = ImageHelper.GetResourceImage("Resources.syn_warning_svr");
            this.buttonCell5Server.Location = new System.Drawing.Point(0, 8);
            this.buttonCell5Server.PressedBackColor = System.Drawing.Color.Transparent;
            this.buttonCell5Server.PressedBorderColor = System.Drawing.Color.Transparent;
            this.buttonCell5Server.Selectable = true;
            this.buttonCell5Server.Size = new System.Drawing.Size(32, 32);
            // 
            // _LblBackgroundSyncProgressText
            // 
            this._LblBackgroundSyncProgressText.AutoSize = false;
            this._LblBackgroundSyncProgressText.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 15, 108, 0, 0, 212, 69);
            this._LblBackgroundSyncProgressText.Name = "_LblBackgroundSyncProgressText";
            this._LblBackgroundSyncProgressText.Text = "BackgroundSyncProgressText";
            this._LblBackgroundSyncProgressText.TextAlignment = Resco.Drawing.Alignment.MiddleCenter;
            // 
            // _BackgroundSyncProgressPanel
            // 
            this._BackgroundSyncProgressPanel.Children.Add(this._LblBackgroundSyncProgressText);
            this._BackgroundSyncProgressPanel.Children.Add(this._LblBackgroundSyncInProgress);
            this._BackgroundSyncProgressPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BackgroundSyncProgressPanel.Location = new System.Drawing.Point(0, 36);
            this._BackgroundSyncProgressPanel.Name = "_BackgroundSyncProgressPanel";
            this._BackgroundSyncProgressPanel.Size = new System.Drawing.Size(238, 214);
            this._BackgroundSyncProgressPanel.TabIndex = 53;
            this._BackgroundSyncProgressPanel.Visible = false;
            // 
            // _LblBackgroundSyncInProgress
            // 
            this._LblBackgroundSyncInProgress.AutoSize = false;
            this._LblBackgroundSyncInProgress.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 15, 64, 0, 0, 211, 46);
            this._LblBackgroundSyncInProgress.Name = "_LblBackgroundSyncInProgress";
            this._LblBackgroundSyncInProgress.Tag = "BACKGROUND_SYNC_IN_PROGRESS";
            this._LblBackgroundSyncInProgress.Text = "Background synchronization in progress";
            this._LblBackgroundSyncInProgress.TextAlignment = Resco.Drawing.Alignment.MiddleCenter;
            // 
            // SynchronizationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this._BackgroundSyncProgressPanel);
            this.Controls.Add(this._Toolbar);
            this.Controls.Add(this._List);
            this.Controls.Add(this._Header);
            this.Name = "SynchronizationForm";
            this.Size = new System.Drawing.Size(238, 295);
            this._BackgroundSyncProgressPanel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        public void SetRowFocus(int index)
        {
        }

        public void RemoveRowFocus()
        {
        }

        /// <summary>
        /// Returns null for every id, so callers must handle a missing rectangle.
        /// </summary>
        public MNRect GetToolbarItemRect(string id)
        {
            return null;
        }
    }
}
