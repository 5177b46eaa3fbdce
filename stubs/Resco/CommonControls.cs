// Stand-in for Resco.Controls.CommonControls (Resco MobileForms): TabControl with a toolbar of tab items,
// TabPage, and the touch-scrolling panels TouchPanel and TouchContainer, as WinForms controls.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Resco.Drawing;

namespace Resco.Controls.CommonControls
{
    public enum ToolbarItemSizeType { Auto, Fixed, Custom, CustomFixed }
    public enum TouchScrollMode { None, Horizontal, Vertical, Both }

    public class SelectionChaningEventArgs : EventArgs
    {
        public SelectionChaningEventArgs(int oldIndex, int newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void SelectionChangingEventHandler(object sender, SelectionChaningEventArgs e);

    /// <summary>The button of a tab page in the tab control's toolbar.</summary>
    public class TabItem
    {
        public TabItem()
        {
            BackColor = SystemColors.Control;
            ForeColor = SystemColors.ControlText;
            FocusedColor = SystemColors.ControlText;
            ItemSizeType = ToolbarItemSizeType.Auto;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color FocusedColor { get; set; }
        public Font Font { get; set; }
        public Font FocusedFont { get; set; }
        public Size CustomSize { get; set; }
        public ToolbarItemSizeType ItemSizeType { get; set; }
        public bool StretchImage { get; set; }
        public Image ImageDefault { get; set; }
        public Image ImageDefaultVGA { get; set; }
        public Image ImagePressed { get; set; }
        public Image ImagePressedVGA { get; set; }
    }

    public class TabPage : Panel
    {
        private readonly TabItem _tabItem = new TabItem();

        public TabItem TabItem
        {
            get { return _tabItem; }
        }

        public void ApplyLayout()
        {
            PerformLayout();
        }
    }

    public class TabPageCollection : Collection<TabPage>
    {
        private readonly TabControl _owner;

        internal TabPageCollection(TabControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TabPage item)
        {
            base.InsertItem(index, item);
            _owner.PagesChanged(item, true);
        }

        protected override void RemoveItem(int index)
        {
            TabPage page = this[index];
            base.RemoveItem(index);
            _owner.PagesChanged(page, false);
        }

        protected override void ClearItems()
        {
            TabPage[] pages = new TabPage[Count];
            CopyTo(pages, 0);
            base.ClearItems();
            foreach (TabPage p in pages)
                _owner.PagesChanged(p, false);
        }
    }

    /// <summary>Pages with a toolbar of their tab items at the bottom; a tap on an item shows its page.</summary>
    public class TabControl : Control, System.ComponentModel.ISupportInitialize
    {
        private readonly TabPageCollection _pages;

        private int _selectedIndex = -1;
        private Size _toolbarSize = new Size(240, 26);

        public TabControl()
        {
            _pages = new TabPageCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public TabPageCollection TabPages { get { return _pages; } }

        /// <summary>The designer's batch of settings: the layout waits for its end.</summary>
        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(); }
        public bool StretchBackgroundImage { get; set; }
        public bool EnableArrowsTransparency { get; set; }
        public Image BmpArrowNext { get; set; }
        public Image BmpArrowNextVGA { get; set; }
        public Image BmpArrowPrevious { get; set; }
        public Image BmpArrowPreviousVGA { get; set; }

        public Size ToolbarSize
        {
            get { return _toolbarSize; }
            set { _toolbarSize = value; PerformLayout(); Invalidate(); }
        }

        public event SelectionChangingEventHandler SelectedIndexChanging;
        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex || value < -1)
                    return;
                if (value >= _pages.Count)
                {
                    // pages added later: remember the wish
                    _selectedIndex = value;
                    return;
                }
                SelectionChangingEventHandler changing = SelectedIndexChanging;
                if (changing != null)
                {
                    SelectionChaningEventArgs e = new SelectionChaningEventArgs(_selectedIndex, value);
                    changing(this, e);
                    if (e.Cancel)
                        return;
                }
                _selectedIndex = value;
                ShowSelected();
                EventHandler changed = SelectedIndexChanged;
                if (changed != null)
                    changed(this, EventArgs.Empty);
            }
        }

        internal void PagesChanged(TabPage page, bool added)
        {
            if (added)
                Controls.Add(page);
            else
                Controls.Remove(page);
            if (_selectedIndex >= _pages.Count)
                _selectedIndex = _pages.Count - 1;
            if (_selectedIndex < 0 && _pages.Count > 0)
                _selectedIndex = 0;
            ShowSelected();
        }

        private void ShowSelected()
        {
            for (int i = 0; i < _pages.Count; i++)
                _pages[i].Visible = i == _selectedIndex;
            PerformLayout();
            Invalidate();
        }

        private Rectangle PageArea
        {
            get { return new Rectangle(0, 0, ClientSize.Width, Math.Max(0, ClientSize.Height - _toolbarSize.Height)); }
        }

        private Rectangle ItemRect(int index)
        {
            int x = 0;
            for (int i = 0; i < index; i++)
                x += ItemWidth(i);
            return new Rectangle(x, ClientSize.Height - _toolbarSize.Height, ItemWidth(index), _toolbarSize.Height);
        }

        private int ItemWidth(int index)
        {
            TabItem item = _pages[index].TabItem;
            if (item.ItemSizeType != ToolbarItemSizeType.Auto && item.CustomSize.Width > 0)
                return item.CustomSize.Width;
            return _pages.Count > 0 ? ClientSize.Width / _pages.Count : 0;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            foreach (TabPage p in _pages)
                p.Bounds = PageArea;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < _pages.Count; i++)
            {
                TabItem item = _pages[i].TabItem;
                Rectangle r = ItemRect(i);
                bool selected = i == _selectedIndex;
                Draw.Fill(e.Graphics, item.BackColor, r);
                Image image = selected ? (item.ImagePressedVGA ?? item.ImagePressed ?? item.ImageDefaultVGA ?? item.ImageDefault) : (item.ImageDefaultVGA ?? item.ImageDefault);
                Draw.Image(e.Graphics, image, r, item.StretchImage, Resco.Drawing.Alignment.MiddleCenter);
                Draw.Text(e.Graphics, item.Text, selected ? (item.FocusedFont ?? item.Font ?? Font) : (item.Font ?? Font), selected ? item.FocusedColor : item.ForeColor, r, Resco.Drawing.Alignment.MiddleCenter, false);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            for (int i = 0; i < _pages.Count; i++)
                if (ItemRect(i).Contains(e.Location))
                {
                    SelectedIndex = i;
                    return;
                }
        }
    }

    public class ScrollBarProperties
    {
        private readonly ScrollProperties _properties;

        internal ScrollBarProperties(ScrollProperties properties)
        {
            _properties = properties;
        }

        public int SmallChange { get { return _properties.SmallChange; } set { _properties.SmallChange = Math.Max(value, 0); } }
        public int LargeChange { get { return _properties.LargeChange; } set { _properties.LargeChange = value; } }
        public bool Visible { get { return _properties.Visible; } set { _properties.Visible = value; } }
    }

    /// <summary>A panel whose content scrolls (by the scroll bar or the wheel).</summary>
    public class TouchPanel : Panel
    {
        public TouchPanel()
        {
            AutoScroll = true;
        }

        public ScrollBarProperties VScrollBarProperties
        {
            get { return new ScrollBarProperties(VerticalScroll); }
        }
    }

    /// <summary>A container whose content scrolls in the directions its TouchScrollMode allows.</summary>
    public class TouchContainer : Panel
    {
        private TouchScrollMode _mode = TouchScrollMode.Vertical;

        public TouchContainer()
        {
            AutoScroll = true;
        }

        public TouchScrollMode TouchScrollMode
        {
            get { return _mode; }
            set { _mode = value; AutoScroll = value != TouchScrollMode.None; }
        }
    }
}
