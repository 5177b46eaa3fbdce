// Stand-in for Resco.Controls.AdvancedList (Resco MobileForms): a list control whose rows are drawn from
// row templates (cells placed at fixed rectangles, bound to the row's data through a mapping). It selects
// rows on a tap and raises its row, cell and button events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Resco.Drawing;

namespace Resco.Controls.AdvancedList
{
    public enum Alignment
    {
        TopLeft = 0, TopCenter = 1, TopRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        BottomLeft = 6, BottomCenter = 7, BottomRight = 8,
        Default = MiddleLeft
    }

    public enum BorderType { None, Flat, Fixed3D }

    /// <summary>Where a cell's value comes from: the cell's constant, or the row's data (Data and Column name the same).</summary>
    public enum CellSourceType { Constant, Data, Column }

    /// <summary>Where a cell takes its value from: a column of the row, by name (through the row's mapping) or by index; with neither, the column at the cell's place in its template.</summary>
    public class CellSource
    {
        public CellSource()
        {
            ColumnIndex = -1;
            SourceType = CellSourceType.Data;
        }

        public CellSourceType SourceType { get; set; }
        public string ColumnName { get; set; }
        public int ColumnIndex { get; set; }

        /// <summary>The value of a Constant source; setting it makes the source Constant.</summary>
        public object ConstantData
        {
            get { return _constantData; }
            set { _constantData = value; SourceType = CellSourceType.Constant; }
        }
        private object _constantData;
    }

    /// <summary>Names the columns of a row's data, in order.</summary>
    public class Mapping
    {
        private readonly List<string> _names;

        public Mapping(params string[] names)
        {
            _names = new List<string>(names ?? new string[0]);
        }

        public int this[string name]
        {
            get { return _names.IndexOf(name); }
        }

        public int Count
        {
            get { return _names.Count; }
        }
    }

    public class Cell
    {
        private Rectangle _bounds;

        public Cell()
        {
            Visible = true;
            Selectable = true;
            BackColor = Color.Transparent;
            ForeColor = SystemColors.WindowText;
            CellSource = new CellSource();
            Anchor = AnchorStyles.Top | AnchorStyles.Left;
        }

        public string Name { get; set; }
        public string DesignName { get; set; }
        public bool Visible { get; set; }
        public bool Selectable { get; set; }
        public bool CustomizeCell { get; set; }
        public bool AutoHeight { get; set; }
        public bool AutoTransparent { get; set; }
        public AnchorStyles Anchor { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Alignment Alignment { get; set; }
        public CellSource CellSource { get; set; }
        public virtual BorderType Border { get; set; }

        public Rectangle Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set { _bounds.Location = value; }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; }
        }

        /// <summary>The cell's value in a row.</summary>
        internal object GetData(Row row)
        {
            if (CellSource.SourceType == CellSourceType.Constant)
                return CellSource.ConstantData;
            if (row == null || row.Data == null)
                return null;
            int index = CellSource.ColumnIndex;
            if (!string.IsNullOrEmpty(CellSource.ColumnName))
                index = row.ColumnIndex(CellSource.ColumnName);
            else if (index < 0 && row.Template != null)
                index = row.Template.CellTemplates.IndexOf(this);
            return index >= 0 && index < row.Data.Length ? row.Data[index] : null;
        }

        /// <summary>The cell's rectangle in a row of the given width: anchored right cells keep their distance to the right edge.</summary>
        internal Rectangle Place(Rectangle row, int templateWidth)
        {
            Rectangle r = _bounds;
            if (r.Width < 0)
                r.Width = row.Width - r.X;
            if ((Anchor & AnchorStyles.Right) != 0 && templateWidth > 0)
            {
                if ((Anchor & AnchorStyles.Left) != 0)
                    r.Width += row.Width - templateWidth;
                else
                    r.X += row.Width - templateWidth;
            }
            r.Offset(row.Location);
            return r;
        }

        internal virtual void Render(System.Drawing.Graphics g, Rectangle r, Row row, bool selected, bool pressed)
        {
            Draw.Fill(g, BackColor, r);
        }

        public virtual Cell Clone()
        {
            Cell copy = (Cell)MemberwiseClone();
            copy.CellSource = new CellSource { ColumnName = CellSource.ColumnName, ColumnIndex = CellSource.ColumnIndex, SourceType = CellSource.SourceType };
            if (CellSource.SourceType == CellSourceType.Constant)
                copy.CellSource.ConstantData = CellSource.ConstantData;
            return copy;
        }

        internal void RenderBorder(System.Drawing.Graphics g, Rectangle r, Color color)
        {
            if (Border != BorderType.None)
                Draw.Border(g, color, 1, r);
        }
    }

    public class TextCell : Cell
    {
        public TextCell()
        {
            TextFont = SystemFonts.DefaultFont;
            SelectedBackColor = Color.Transparent;
            SelectedForeColor = Color.Transparent;
        }

        public Font TextFont { get; set; }
        public Color SelectedBackColor { get; set; }
        public Color SelectedForeColor { get; set; }
        public string FormatString { get; set; }

        internal override void Render(System.Drawing.Graphics g, Rectangle r, Row row, bool selected, bool pressed)
        {
            Draw.Fill(g, selected ? SelectedBackColor : BackColor, r);
            object data = GetData(row);
            string text = data == null ? string.Empty : string.IsNullOrEmpty(FormatString) ? Convert.ToString(data) : string.Format(FormatString, data);
            // a transparent selected fore colour (the default) keeps the cell's own colour
            Draw.Text(g, text, TextFont, selected && SelectedForeColor.A != 0 ? SelectedForeColor : ForeColor, r, (Resco.Drawing.Alignment)(int)Alignment, false);
        }
    }

    public class ImageCell : Cell
    {
        public ImageCell()
        {
            ImageIndex = -1;
        }

        public ImageCell(ImageCell template)
            : this()
        {
            if (template != null)
            {
                Name = template.Name;
                DesignName = template.DesignName;
                Bounds = template.Bounds;
                Visible = template.Visible;
                Anchor = template.Anchor;
                Alignment = template.Alignment;
                CellSource = template.CellSource;
                ImageList = template.ImageList;
                ImageIndex = template.ImageIndex;
                AutoResize = template.AutoResize;
                AutoTransparent = template.AutoTransparent;
                BackColor = template.BackColor;
            }
        }

        public bool AutoResize { get; set; }
        public int ImageIndex { get; set; }
        public object ImageList { get; set; }

        internal static Image ImageOf(object imageList, int index)
        {
            if (index < 0)
                return null;
            ImageList winList = imageList as ImageList;
            if (winList != null)
                return index < winList.Images.Count ? winList.Images[index] : null;
            ImageListEx exList = imageList as ImageListEx;
            if (exList != null)
                return index < exList.Images.Count ? exList.Images[index] : null;
            return null;
        }

        /// <summary>The image shown for the cell's value: the value when it is an image, the image list's entry for an index or a bool, else the cell's ImageIndex.</summary>
        protected virtual Image GetImage(object data)
        {
            if (data is Image)
                return (Image)data;
            int index = ImageIndex;
            if (data != null)
            {
                int i;
                if (data is bool)
                    index = (bool)data ? 1 : 0;
                else if (int.TryParse(Convert.ToString(data), out i))
                    index = i;
            }
            return ImageOf(ImageList, index);
        }

        internal override void Render(System.Drawing.Graphics g, Rectangle r, Row row, bool selected, bool pressed)
        {
            base.Render(g, r, row, selected, pressed);
            Draw.Image(g, GetImage(GetData(row)), r, AutoResize, (Resco.Drawing.Alignment)(int)Alignment);
            RenderBorder(g, r, ForeColor);
        }
    }

    public class ButtonCell : Cell
    {
        public ButtonCell()
        {
            ImageIndex = -1;
            TextFont = SystemFonts.DefaultFont;
            TextAlignment = Alignment.MiddleCenter;
            BorderColor = SystemColors.ControlDark;
            PressedBackColor = SystemColors.Highlight;
            PressedBorderColor = SystemColors.ControlDark;
        }

        public string Text { get; set; }
        public Font TextFont { get; set; }
        public Alignment TextAlignment { get; set; }
        public Color BorderColor { get; set; }
        public Color PressedBackColor { get; set; }
        public Color PressedBorderColor { get; set; }
        public Image ImageDefault { get; set; }
        public Image ImageDefaultVGA { get; set; }
        public Image ImagePressed { get; set; }
        public Image ImagePressedVGA { get; set; }
        public int ImageIndex { get; set; }
        public object ImageList { get; set; }
        public bool AutoResizeImage { get; set; }

        internal override void Render(System.Drawing.Graphics g, Rectangle r, Row row, bool selected, bool pressed)
        {
            Draw.Fill(g, pressed ? PressedBackColor : BackColor, r);
            // The VGA images win whenever they are set, whatever the screen's resolution; Resco
            // uses its VGA images only on high-resolution screens and the plain ones otherwise.
            Image image = pressed ? (ImagePressedVGA ?? ImagePressed) : null;
            image = image ?? ImageDefaultVGA ?? ImageDefault ?? ImageCell.ImageOf(ImageList, ImageIndex);
            Draw.Image(g, image, r, AutoResizeImage, Resco.Drawing.Alignment.MiddleCenter, AutoTransparent);
            // data naming an image index (the +/- buttons' "1"/"0") is no text
            object data = GetData(row);
            string text = Text ?? (int.TryParse(data as string, out _) ? null : data as string);
            Draw.Text(g, text, TextFont, ForeColor, r, (Resco.Drawing.Alignment)(int)TextAlignment, false);
            Draw.Border(g, pressed ? PressedBorderColor : BorderColor, 1, r);
        }
    }

    /// <summary>The cells of a template; a name that no cell has gives null.</summary>
    public class CellCollection : Collection<Cell>
    {
        /// <summary>The cell of that name; setting replaces it (or adds the cell when none has the name).</summary>
        public Cell this[string name]
        {
            get
            {
                foreach (Cell c in this)
                    if (c.Name == name)
                        return c;
                return null;
            }
            set
            {
                for (int i = 0; i < Count; i++)
                    if (this[i].Name == name)
                    {
                        this[i] = value;
                        return;
                    }
                Add(value);
            }
        }
    }

    public class RowTemplate
    {
        private CellCollection _cells = new CellCollection();

        public RowTemplate()
        {
            Height = 16;
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
        }

        public string Name { get; set; }
        public int Height { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }

        public CellCollection CellTemplates
        {
            get { return _cells; }
        }

        public RowTemplate Clone()
        {
            RowTemplate copy = (RowTemplate)MemberwiseClone();
            copy._cells = new CellCollection();
            foreach (Cell c in _cells)
                copy._cells.Add(c.Clone());
            return copy;
        }
    }

    public class TemplateCollection : Collection<RowTemplate>
    {
        public RowTemplate this[string name]
        {
            get
            {
                foreach (RowTemplate t in this)
                    if (t.Name == name)
                        return t;
                return null;
            }
        }
    }

    public class Row
    {
        public Row()
            : this(0, 0, new object[0], null)
        {
        }

        public Row(int templateIndex, int selectedTemplateIndex, object[] data, Mapping mapping)
        {
            TemplateIndex = templateIndex;
            SelectedTemplateIndex = selectedTemplateIndex;
            Data = data ?? new object[0];
            Mapping = mapping;
        }

        /// <summary>A row without a mapping; the alternate template indices (-1 for none) are kept but not drawn differently.</summary>
        public Row(int templateIndex, int selectedTemplateIndex, int alternateTemplateIndex, int alternateSelectedTemplateIndex, object[] data)
            : this(templateIndex, selectedTemplateIndex, data, null)
        {
            AlternateTemplateIndex = alternateTemplateIndex;
            AlternateSelectedTemplateIndex = alternateSelectedTemplateIndex;
        }

        public int TemplateIndex { get; set; }
        public int SelectedTemplateIndex { get; set; }
        public int AlternateTemplateIndex { get; set; }
        public int AlternateSelectedTemplateIndex { get; set; }

        /// <summary>Replaces the row's data and redraws it.</summary>
        public void SetData(object[] data)
        {
            Data = data ?? new object[0];
            if (Owner != null)
                Owner.RowsChanged();
        }
        public object[] Data { get; set; }
        public Mapping Mapping { get; set; }
        public object Tag { get; set; }

        /// <summary>Whether the row is the list's selected row; setting it selects (or unselects) the row in its list.</summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (Owner != null)
                {
                    if (value)
                        Owner.SelectedRow = this;
                    else if (Owner.SelectedRow == this)
                        Owner.SelectedRow = null;
                }
                else
                {
                    _selected = value;
                }
            }
        }
        private bool _selected;

        internal void SetSelected(bool value)
        {
            _selected = value;
        }

        /// <summary>The index of a named column in the row's data (through the mapping), -1 when unknown.</summary>
        internal int ColumnIndex(string name)
        {
            return Mapping != null ? Mapping[name] : -1;
        }

        public object this[string columnName]
        {
            get
            {
                int i = ColumnIndex(columnName);
                return i >= 0 && i < Data.Length ? Data[i] : null;
            }
            set
            {
                int i = ColumnIndex(columnName);
                if (i < 0 || i >= Data.Length)
                    throw new ArgumentException("Unknown column: " + columnName);
                Data[i] = value;
                if (Owner != null)
                    Owner.RowsChanged();
            }
        }

        internal AdvancedList Owner { get; set; }

        public int Index
        {
            get { return Owner != null ? Owner.DataRows.IndexOf(this) : -1; }
        }

        /// <summary>The template the row is drawn with now.</summary>
        public RowTemplate Template
        {
            get
            {
                if (Owner == null)
                    return null;
                int i = Selected ? SelectedTemplateIndex : TemplateIndex;
                return i >= 0 && i < Owner.Templates.Count ? Owner.Templates[i] : null;
            }
        }

        public string[] StringData
        {
            get
            {
                string[] s = new string[Data.Length];
                for (int i = 0; i < Data.Length; i++)
                    s[i] = Convert.ToString(Data[i]);
                return s;
            }
        }

        public object this[int index]
        {
            get { return Data[index]; }
            set
            {
                Data[index] = value;
                if (Owner != null)
                    Owner.RowsChanged();
            }
        }
    }

    public class RowCollection : Collection<Row>
    {
        private readonly AdvancedList _owner;

        internal RowCollection(AdvancedList owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Row item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.RowsChanged();
        }

        protected override void RemoveItem(int index)
        {
            if (_owner.SelectedRow == this[index])
                _owner.SelectedRow = null;
            this[index].Owner = null;
            base.RemoveItem(index);
            _owner.RowsChanged();
        }

        protected override void ClearItems()
        {
            _owner.SelectedRow = null;
            foreach (Row r in this)
                r.Owner = null;
            base.ClearItems();
            _owner.RowsChanged();
        }
    }

    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(Row row, Cell cell, int rowIndex, int offset)
        {
            DataRow = row;
            Cell = cell;
            RowIndex = rowIndex;
            Offset = offset;
        }

        public Row DataRow { get; private set; }
        public Cell Cell { get; private set; }
        public int RowIndex { get; private set; }
        /// <summary>The row's top, in the list's client coordinates.</summary>
        public int Offset { get; private set; }
        public int CellIndex { get { return DataRow != null && DataRow.Template != null ? DataRow.Template.CellTemplates.IndexOf(Cell) : -1; } }
    }

    public delegate void CellEventHandler(object sender, CellEventArgs e);
    public delegate void ButtonEventHandler(object sender, CellEventArgs e);

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(Row row, int rowIndex, int offset)
        {
            DataRow = row;
            RowIndex = rowIndex;
            Offset = offset;
        }

        public Row DataRow { get; private set; }
        public int RowIndex { get; private set; }
        public int Offset { get; private set; }
    }

    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public class CustomizeCellEventArgs : EventArgs
    {
        public CustomizeCellEventArgs(Row row, Cell cell)
        {
            DataRow = row;
            Cell = cell;
        }

        public Row DataRow { get; private set; }
        public Cell Cell { get; set; }
    }

    public delegate void CustomizeCellEventHandler(object sender, CustomizeCellEventArgs e);

    public class AdvancedList : Control
    {
        private readonly TemplateCollection _templates = new TemplateCollection();
        private readonly RowCollection _rows;
        private readonly VScrollBar _scrollBar = new VScrollBar();
        private int _updating;
        private Row _selected;
        private Row _pressedRow;
        private Cell _pressedCell;
        private int _templateWidth;

        public AdvancedList()
        {
            _rows = new RowCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            _scrollBar.Dock = DockStyle.Right;
            _scrollBar.Visible = false;
            _scrollBar.ValueChanged += delegate { Invalidate(); };
            Controls.Add(_scrollBar);
            AutoSelectRow = true;
            GridColor = SystemColors.ControlLight;
            BackColor = SystemColors.Window;
        }

        public TemplateCollection Templates { get { return _templates; } }
        public RowCollection DataRows { get { return _rows; } }

        public Color GridColor { get; set; }
        public bool AutoSelectRow { get; set; }
        /// <summary>
        /// In this stub TouchScrolling is only stored and never read, so dragging a finger over the
        /// rows never scrolls them; in Resco's list, setting it makes the rows scroll by dragging.
        /// </summary>
        public bool TouchScrolling { get; set; }
        public AutoValidate AutoValidate { get; set; }

        public int ScrollbarWidth
        {
            get { return _scrollBar.Width; }
            set { _scrollBar.Width = Math.Max(1, value); }
        }

        /// <summary>How far, in pixels, the rows are scrolled.</summary>
        public int ScrollPos
        {
            get { return _scrollBar.Visible ? _scrollBar.Value : 0; }
            set
            {
                UpdateScrollBar();
                if (_scrollBar.Visible)
                    _scrollBar.Value = Math.Max(0, Math.Min(value, Math.Max(0, _scrollBar.Maximum - _scrollBar.LargeChange + 1)));
            }
        }

        public Row SelectedRow
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;
                if (_selected != null)
                    _selected.SetSelected(false);
                _selected = value;
                if (_selected != null)
                    _selected.SetSelected(true);
                RowsChanged();
            }
        }

        public event RowEventHandler RowSelect;
        public event CellEventHandler CellClick;
        public event ButtonEventHandler ButtonClick;
        public event CustomizeCellEventHandler CustomizeCell;

        public void BeginUpdate()
        {
            _updating++;
        }

        public void EndUpdate()
        {
            if (_updating > 0)
                _updating--;
            if (_updating == 0)
                RowsChanged();
        }

        internal void RowsChanged()
        {
            if (_updating > 0)
                return;
            UpdateScrollBar();
            Invalidate();
        }

        /// <summary>A template's own height; an auto-height template (Height -1) is as high as its cells reach.</summary>
        private int RowHeight(Row row)
        {
            RowTemplate t = row.Template;
            if (t == null || t.Height >= 0)
                return t != null ? t.Height : 0;
            Rectangle rowRect = new Rectangle(0, 0, ContentWidth, 0);
            Rectangle[] rects = CellRects(t, t.CellTemplates, rowRect);
            int height = 0;
            for (int i = 0; i < rects.Length; i++)
                if (t.CellTemplates[i].Visible)
                    height = Math.Max(height, rects[i].Bottom);
            return height;
        }

        /// <summary>
        /// The rectangles of the cells in a row's rectangle. In an auto-height template an AutoHeight text cell is one
        /// line of its font high and sits below the visible AutoHeight text cell before it.
        /// </summary>
        private Rectangle[] CellRects(RowTemplate t, IList<Cell> cells, Rectangle rowRect)
        {
            Rectangle[] rects = new Rectangle[cells.Count];
            int below = rowRect.Y;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell c = cells[i];
                rects[i] = c.Place(rowRect, TemplateWidth);
                TextCell text = c as TextCell;
                if (t.Height < 0 && c.AutoHeight && text != null && c.Visible)
                {
                    rects[i].Y = below + c.Location.Y;
                    rects[i].Height = (text.TextFont ?? SystemFonts.DefaultFont).Height;
                    below = rects[i].Bottom;
                }
            }
            return rects;
        }

        private int RowTop(int index)
        {
            int y = 0;
            for (int i = 0; i < index && i < _rows.Count; i++)
                y += RowHeight(_rows[i]);
            return y;
        }

        private int ContentWidth
        {
            get { return ClientSize.Width - (_scrollBar.Visible ? _scrollBar.Width : 0); }
        }

        private void UpdateScrollBar()
        {
            int total = RowTop(_rows.Count);
            bool scroll = total > ClientSize.Height;
            if (scroll)
            {
                _scrollBar.Maximum = total;
                _scrollBar.LargeChange = Math.Max(1, ClientSize.Height);
                _scrollBar.SmallChange = 16;
            }
            _scrollBar.Visible = scroll;
        }

        /// <summary>Scrolls so that the row at the index is in view.</summary>
        public void EnsureVisible(int index)
        {
            if (index < 0 || index >= _rows.Count)
                return;
            int top = RowTop(index), bottom = top + RowHeight(_rows[index]);
            if (top < ScrollPos)
                ScrollPos = top;
            else if (bottom > ScrollPos + ClientSize.Height)
                ScrollPos = bottom - ClientSize.Height;
        }

        public void EnsureVisible(Row row)
        {
            EnsureVisible(_rows.IndexOf(row));
        }

        /// <summary>The rectangle of a cell of the row at the index, in client coordinates; a cell index of -1 gives the whole row.</summary>
        public Rectangle GetCellBounds(int rowIndex, int cellIndex)
        {
            if (rowIndex < 0 || rowIndex >= _rows.Count)
                return Rectangle.Empty;
            Row row = _rows[rowIndex];
            Rectangle r = new Rectangle(0, RowTop(rowIndex) - ScrollPos, ContentWidth, RowHeight(row));
            RowTemplate t = row.Template;
            if (cellIndex < 0 || t == null || cellIndex >= t.CellTemplates.Count)
                return r;
            return CellRects(t, t.CellTemplates, r)[cellIndex];
        }

        private int TemplateWidth
        {
            get { return _templateWidth > 0 ? _templateWidth : ContentWidth; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_templateWidth == 0)
                _templateWidth = ContentWidth;
        }

        protected override void OnResize(EventArgs e)
        {
            if (_templateWidth == 0 && Width > 0)
                _templateWidth = ContentWidth;
            base.OnResize(e);
            UpdateScrollBar();
        }

        private Cell Customize(Row row, Cell cell)
        {
            CustomizeCellEventHandler h = CustomizeCell;
            if (!cell.CustomizeCell || h == null)
                return cell;
            CustomizeCellEventArgs e = new CustomizeCellEventArgs(row, cell);
            h(this, e);
            return e.Cell ?? cell;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            System.Drawing.Graphics g = e.Graphics;
            int y = -ScrollPos;
            for (int i = 0; i < _rows.Count && y < ClientSize.Height; i++)
            {
                Row row = _rows[i];
                int h = RowHeight(row);
                if (y + h > 0)
                {
                    RowTemplate t = row.Template;
                    Rectangle rowRect = new Rectangle(0, y, ContentWidth, h);
                    Draw.Fill(g, t.BackColor, rowRect);
                    List<Cell> cells = new List<Cell>();
                    foreach (Cell template in t.CellTemplates)
                        cells.Add(Customize(row, template));
                    Rectangle[] rects = CellRects(t, cells, rowRect);
                    for (int c = 0; c < cells.Count; c++)
                        if (cells[c].Visible)
                            cells[c].Render(g, rects[c], row, row.Selected, row == _pressedRow && t.CellTemplates[c] == _pressedCell);
                    using (Pen p = new Pen(GridColor))
                        g.DrawLine(p, 0, y + h - 1, rowRect.Right, y + h - 1);
                }
                y += h;
            }
        }

        private int RowAt(int y, out int top)
        {
            top = -ScrollPos;
            for (int i = 0; i < _rows.Count; i++)
            {
                int h = RowHeight(_rows[i]);
                if (y >= top && y < top + h)
                    return i;
                top += h;
            }
            return -1;
        }

        private Cell CellAt(Row row, Rectangle rowRect, Point p)
        {
            RowTemplate t = row.Template;
            if (t == null)
                return null;
            Rectangle[] rects = CellRects(t, t.CellTemplates, rowRect);
            for (int i = t.CellTemplates.Count - 1; i >= 0; i--)
            {
                Cell c = t.CellTemplates[i];
                if (c.Visible && rects[i].Contains(p))
                    return c;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int top;
            int index = RowAt(e.Y, out top);
            if (index < 0)
                return;
            _pressedRow = _rows[index];
            _pressedCell = CellAt(_pressedRow, new Rectangle(0, top, ContentWidth, RowHeight(_pressedRow)), e.Location);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Row pressedRow = _pressedRow;
            Cell pressedCell = _pressedCell;
            _pressedRow = null;
            _pressedCell = null;
            Invalidate();
            int top;
            int index = RowAt(e.Y, out top);
            if (index < 0 || _rows[index] != pressedRow)
                return;
            Cell cell = CellAt(pressedRow, new Rectangle(0, top, ContentWidth, RowHeight(pressedRow)), e.Location);
            if (cell != pressedCell)
                return;
            Activate(index, cell, top);
        }

        /// <summary>A tap or the Enter key on a row: a button cell raises ButtonClick; any other raises CellClick and selects the row.</summary>
        private void Activate(int index, Cell cell, int top)
        {
            Row row = _rows[index];
            if (cell is ButtonCell)
            {
                ButtonEventHandler b = ButtonClick;
                if (b != null)
                    b(this, new CellEventArgs(row, cell, index, top));
                return;
            }
            if (cell != null)
            {
                CellEventHandler c = CellClick;
                if (c != null)
                    c(this, new CellEventArgs(row, cell, index, top));
            }
            if (AutoSelectRow && (cell == null || cell.Selectable))
            {
                SelectedRow = row;
                RowEventHandler r = RowSelect;
                if (r != null)
                    r(this, new RowEventArgs(row, index, top));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || _rows.Count == 0)
                return;
            int index = _selected != null ? _rows.IndexOf(_selected) : -1;
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                index = Math.Max(0, Math.Min(_rows.Count - 1, index + (e.KeyCode == Keys.Down ? 1 : -1)));
                SelectedRow = _rows[index];
                EnsureVisible(index);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Enter && index >= 0)
            {
                Activate(index, null, RowTop(index) - ScrollPos);
                e.Handled = true;
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys k = keyData & Keys.KeyCode;
            return k == Keys.Up || k == Keys.Down || k == Keys.Enter || base.IsInputKey(keyData);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_scrollBar.Visible)
                ScrollPos = ScrollPos - e.Delta / 120 * 48;
        }
    }
}

namespace Resco.Controls.AdvancedList.Design
{
    /// <summary>Marks a property as shown in the designer.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Class)]
    public class BrowsableAttribute : Attribute
    {
        public BrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; private set; }
    }
}
