// Stand-in for Resco.UIElements (Resco MobileForms): light-weight elements that are not windows; a host
// control (UIElementPanelControl) lays them out by their ElementLayout, draws them and hands them the mouse
// and keys. Text boxes and combo boxes edit through a real WinForms control that the host places over them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Resco.Drawing;

namespace Resco.UIElements
{
    public enum HAlignment { None, Left, Center, Right, Stretch, Fill }
    public enum VAlignment { None, Top, Center, Bottom, Stretch, Fill }
    public enum ImageLayout { None, Tile, Center, Stretch, Zoom }
    public enum ImageSizeMode { Normal, StretchImage, AutoSize, CenterImage, Zoom }
    public enum TextImageRelation { Overlay, ImageAboveText, TextAboveImage, ImageBeforeText, TextBeforeImage, ImageOnly }
    public enum TextBoxAction { None, Clear, Delete }
    public enum StateIcon { None, Clear, Delete, DeleteText }
    public enum CheckState { Unchecked, Checked, Indeterminate }
    public enum ScrollDirection { None = 0, Horizontal = 1, Vertical = 2, Both = 3 }
    public enum UITextBoxButtonVisibleMode { Always, Never, WhenNotEmpty, IfNonempty }
    public enum UITextBoxCharacterCasing { Normal, Upper, Lower }
    public enum ScrollBarsMode { Auto, Always, Never }

    public class UIMouseEventArgs : EventArgs
    {
        public UIMouseEventArgs(MouseButtons button, int x, int y)
        {
            Button = button;
            X = x;
            Y = y;
        }

        public MouseButtons Button { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public Point Location { get { return new Point(X, Y); } }
    }

    public delegate void UIMouseEventHandler(object sender, UIMouseEventArgs e);

    public class UIPaintEventArgs : EventArgs
    {
        public UIPaintEventArgs(System.Drawing.Graphics graphics, Rectangle clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public System.Drawing.Graphics Graphics { get; private set; }
        public Rectangle ClipRectangle { get; private set; }
    }

    public delegate void UIPaintEventHandler(object sender, UIPaintEventArgs e, Rectangle rect);

    /// <summary>Where an element sits in its parent: alignments, the four margins and a size.</summary>
    public class ElementLayout
    {
        public ElementLayout()
            : this(HAlignment.Left, VAlignment.Top, 0, 0, 0, 0, 0, 0)
        {
        }

        public ElementLayout(HAlignment horizontalAlignment, VAlignment verticalAlignment, int leftMargin, int topMargin, int rightMargin, int bottomMargin, int width, int height)
        {
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            LeftMargin = leftMargin;
            TopMargin = topMargin;
            RightMargin = rightMargin;
            BottomMargin = bottomMargin;
            Size = new Size(width, height);
        }

        public HAlignment HorizontalAlignment { get; set; }
        public VAlignment VerticalAlignment { get; set; }
        public int LeftMargin { get; set; }
        public int TopMargin { get; set; }
        public int RightMargin { get; set; }
        public int BottomMargin { get; set; }
        public Size Size { get; set; }

        public int Width
        {
            get { return Size.Width; }
            set { Size = new Size(value, Size.Height); }
        }

        public int Height
        {
            get { return Size.Height; }
            set { Size = new Size(Size.Width, value); }
        }

        /// <summary>The element's rectangle inside a parent area; a 0 size takes the element's own preferred size, and a larger preferred size (an auto-size label's text) wins.</summary>
        internal Rectangle Arrange(Size area, Size preferred)
        {
            int w = Math.Max(Size.Width, preferred.Width);
            int h = Math.Max(Size.Height, preferred.Height);
            int x, y;
            switch (HorizontalAlignment)
            {
                case HAlignment.Center: x = (area.Width - w) / 2 + LeftMargin - RightMargin; break;
                case HAlignment.Right: x = area.Width - RightMargin - w; break;
                case HAlignment.Stretch:
                case HAlignment.Fill: x = LeftMargin; w = Math.Max(0, area.Width - LeftMargin - RightMargin); break;
                default: x = LeftMargin; break;
            }
            switch (VerticalAlignment)
            {
                case VAlignment.Center: y = (area.Height - h) / 2 + TopMargin - BottomMargin; break;
                case VAlignment.Bottom: y = area.Height - BottomMargin - h; break;
                case VAlignment.Stretch:
                case VAlignment.Fill: y = TopMargin; h = Math.Max(0, area.Height - TopMargin - BottomMargin); break;
                default: y = TopMargin; break;
            }
            return new Rectangle(x, y, w, h);
        }
    }

    /// <summary>The drawn background of a state of an element (focused, pressed, disabled).</summary>
    public class UIBackground
    {
        public UIBackground()
        {
            BackColor = Color.Empty;
            BorderColor = Color.Empty;
            BorderThickness = -1;
        }

        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public int BorderThickness { get; set; }
        public Image Image { get; set; }
    }

    /// <summary>What an element calls on the control that hosts it.</summary>
    internal interface IElementHost
    {
        Control HostControl { get; }
        void InvalidateElement(UIElement element);
        void RelayoutElements();
        void FocusElement(UIElement element);
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _ownerElement;
        private readonly IElementHost _ownerHost;

        internal UIElementCollection(UIElement ownerElement, IElementHost ownerHost)
        {
            _ownerElement = ownerElement;
            _ownerHost = ownerHost;
        }

        public void AddRange(IEnumerable<UIElement> elements)
        {
            foreach (UIElement e in elements)
                Add(e);
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            item.SetParent(_ownerElement, _ownerHost);
            Changed();
        }

        protected override void SetItem(int index, UIElement item)
        {
            this[index].SetParent(null, null);
            base.SetItem(index, item);
            item.SetParent(_ownerElement, _ownerHost);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].SetParent(null, null);
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (UIElement e in this)
                e.SetParent(null, null);
            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            IElementHost host = _ownerHost ?? (_ownerElement != null ? _ownerElement.Host : null);
            if (host != null)
                host.RelayoutElements();
        }
    }

    public class UIElement
    {
        private ElementLayout _layout = new ElementLayout();
        private Rectangle _bounds;
        private bool _visible = true;
        private bool _enabled = true;
        private string _text = string.Empty;
        private Font _font;
        private Color _backColor = Color.Transparent;
        private Color _foreColor = SystemColors.ControlText;

        public UIElement()
        {
            TabStop = true;
            IsFocusable = true;
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public int TabIndex { get; set; }
        public bool TabStop { get; set; }
        public bool IsFocusable { get; set; }

        public UIElement Parent { get; private set; }
        internal IElementHost Host { get; private set; }

        internal virtual void SetParent(UIElement parent, IElementHost host)
        {
            Parent = parent;
            Host = host ?? (parent != null ? parent.Host : null);
            OnHostChanged();
        }

        internal virtual void OnHostChanged()
        {
        }

        public ElementLayout Layout
        {
            get { return _layout; }
            set
            {
                _layout = value ?? new ElementLayout();
                if (Host != null)
                    Host.RelayoutElements();
                else
                    _bounds = _layout.Arrange(Size.Empty, GetPreferredSize());
            }
        }

        /// <summary>The rectangle in the parent's coordinates, as last laid out.</summary>
        public Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                _layout = new ElementLayout(HAlignment.Left, VAlignment.Top, value.X, value.Y, 0, 0, value.Width, value.Height);
                SetBounds(value);
                if (Host != null)
                    Host.RelayoutElements();
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set { Bounds = new Rectangle(value, _bounds.Size); }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { Bounds = new Rectangle(_bounds.Location, value); }
        }

        public int Width
        {
            get { return _bounds.Width; }
            set { Size = new Size(value, _bounds.Height); }
        }

        public int Height
        {
            get { return _bounds.Height; }
            set { Size = new Size(_bounds.Width, value); }
        }

        internal virtual void SetBounds(Rectangle bounds)
        {
            _bounds = bounds;
        }

        /// <summary>The rectangle in the host control's coordinates.</summary>
        internal Rectangle HostBounds
        {
            get
            {
                Rectangle r = _bounds;
                for (UIElement p = Parent; p != null; p = p.Parent)
                    r.Offset(p._bounds.X - p.ScrollOffset.X, p._bounds.Y - p.ScrollOffset.Y);
                return r;
            }
        }

        internal virtual Point ScrollOffset
        {
            get { return Point.Empty; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                OnVisibleChanged();
                if (Host != null)
                    Host.RelayoutElements();
            }
        }

        internal virtual void OnVisibleChanged()
        {
        }

        internal bool IsShown
        {
            get
            {
                for (UIElement e = this; e != null; e = e.Parent)
                    if (!e._visible)
                        return false;
                return true;
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnEnabledChanged();
                Invalidate();
            }
        }

        internal virtual void OnEnabledChanged()
        {
        }

        public virtual string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                OnTextChanged(EventArgs.Empty);
                Invalidate();
            }
        }

        public event EventHandler TextChanged;

        protected virtual void OnTextChanged(EventArgs e)
        {
            EventHandler h = TextChanged;
            if (h != null)
                h(this, e);
        }

        public virtual Font Font
        {
            get { return _font ?? (Parent != null ? Parent.Font : Host != null ? Host.HostControl.Font : SystemFonts.DefaultFont); }
            set { _font = value; Invalidate(); }
        }

        public virtual Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; Invalidate(); }
        }

        public virtual Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; Invalidate(); }
        }

        public Color BorderColor { get; set; }
        public int BorderThickness { get; set; }

        public bool Focused { get; internal set; }

        public event UIMouseEventHandler Click;
        public event UIMouseEventHandler MouseDown;
        public event UIMouseEventHandler MouseUp;
        public event UIPaintEventHandler Paint;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event CancelEventHandler GettingFocus;
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;

        public void Invalidate()
        {
            if (Host != null)
                Host.InvalidateElement(this);
        }

        public void InvalidateContent()
        {
            Invalidate();
        }

        public void Refresh()
        {
            Invalidate();
            if (Host != null)
                Host.HostControl.Update();
        }

        /// <summary>Lays the element out again in its parent.</summary>
        public void ApplyLayout()
        {
            if (Host != null)
                Host.RelayoutElements();
            else
                _bounds = _layout.Arrange(_bounds.Size, GetPreferredSize());
        }

        public bool Focus()
        {
            if (!IsFocusable || !Enabled || Host == null)
                return false;
            Host.FocusElement(this);
            return Focused;
        }

        public void Select()
        {
            Focus();
        }

        internal bool RaiseGettingFocus()
        {
            CancelEventHandler h = GettingFocus;
            if (h == null)
                return true;
            CancelEventArgs e = new CancelEventArgs();
            h(this, e);
            return !e.Cancel;
        }

        internal virtual void OnGotFocus()
        {
            Focused = true;
            EventHandler h = GotFocus;
            if (h != null)
                h(this, EventArgs.Empty);
            Invalidate();
        }

        internal virtual void OnLostFocus()
        {
            Focused = false;
            EventHandler h = LostFocus;
            if (h != null)
                h(this, EventArgs.Empty);
            Invalidate();
        }

        /// <summary>The size the element takes when its layout gives none.</summary>
        public virtual Size GetPreferredSize()
        {
            return _layout.Size;
        }

        /// <summary>Lays out the children, if any, inside this element's rectangle.</summary>
        internal virtual void ArrangeChildren()
        {
        }

        /// <summary>Draws the element at its host rectangle.</summary>
        internal void Render(System.Drawing.Graphics g)
        {
            if (!_visible)
                return;
            Rectangle r = HostBounds;
            OnRender(g, r);
            UIPaintEventHandler h = Paint;
            if (h != null)
                h(this, new UIPaintEventArgs(g, r), r);
        }

        protected virtual void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            Draw.Fill(g, BackColor, r);
            Draw.Border(g, BorderColor, BorderThickness, r);
        }

        /// <summary>The deepest visible element at a point in the parent's coordinates.</summary>
        internal virtual UIElement HitTest(Point p)
        {
            return _visible && _bounds.Contains(p) ? this : null;
        }

        internal virtual void OnMouseDown(UIMouseEventArgs e)
        {
            UIMouseEventHandler h = MouseDown;
            if (h != null)
                h(this, e);
        }

        internal virtual void OnMouseUp(UIMouseEventArgs e, bool inside)
        {
            UIMouseEventHandler h = MouseUp;
            if (h != null)
                h(this, e);
            if (inside && Enabled)
                OnClick(e);
        }

        protected virtual void OnClick(UIMouseEventArgs e)
        {
            UIMouseEventHandler h = Click;
            if (h != null)
                h(this, e);
        }

        internal virtual void OnKeyDown(KeyEventArgs e)
        {
            KeyEventHandler h = KeyDown;
            if (h != null)
                h(this, e);
            if (!e.Handled && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) && Enabled)
                OnClick(new UIMouseEventArgs(MouseButtons.None, 0, 0));
        }

        internal virtual void OnKeyPress(KeyPressEventArgs e)
        {
            KeyPressEventHandler h = KeyPress;
            if (h != null)
                h(this, e);
        }

        internal static Size MeasureText(string text, Font font, int maxWidth)
        {
            if (string.IsNullOrEmpty(text))
                return new Size(0, font.Height);
            Size s = TextRenderer.MeasureText(text, font, new Size(maxWidth > 0 ? maxWidth : int.MaxValue, int.MaxValue), maxWidth > 0 ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
            return new Size(s.Width + 2, s.Height);
        }
    }

    public class UIControl : UIElement
    {
        private UIBackground _focused = new UIBackground();
        private UIBackground _pressed = new UIBackground();
        private UIBackground _disabled = new UIBackground();

        public UIBackground FocusedBackground { get { return _focused; } set { _focused = value ?? new UIBackground(); } }
        public UIBackground PressedBackground { get { return _pressed; } set { _pressed = value ?? new UIBackground(); } }
        public UIBackground DisabledBackground { get { return _disabled; } set { _disabled = value ?? new UIBackground(); } }

        public Image BackgroundImage { get; set; }
        public ImageLayout BackgroundImageLayout { get; set; }
        public int RoundedCornerRadius { get; set; }

        internal bool Pressed { get; set; }

        internal override void OnMouseDown(UIMouseEventArgs e)
        {
            Pressed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        internal override void OnMouseUp(UIMouseEventArgs e, bool inside)
        {
            Pressed = false;
            Invalidate();
            base.OnMouseUp(e, inside);
        }

        /// <summary>The background for the element's present state.</summary>
        protected UIBackground StateBackground
        {
            get
            {
                if (!Enabled)
                    return _disabled;
                if (Pressed)
                    return _pressed;
                if (Focused)
                    return _focused;
                return null;
            }
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            UIBackground state = StateBackground;
            Color back = state != null && !state.BackColor.IsEmpty ? state.BackColor : BackColor;
            Color border = state != null && !state.BorderColor.IsEmpty ? state.BorderColor : BorderColor;
            int thickness = state != null && state.BorderThickness >= 0 ? state.BorderThickness : BorderThickness;
            Draw.Fill(g, back, r);
            Image bg = state != null && state.Image != null ? state.Image : BackgroundImage;
            if (bg != null)
            {
                if (BackgroundImageLayout == ImageLayout.Stretch || BackgroundImageLayout == ImageLayout.Zoom)
                    g.DrawImage(bg, r);
                else
                    Draw.Image(g, bg, r, false, Alignment.MiddleCenter);
            }
            Draw.Border(g, border, thickness, r);
        }
    }

    public class UILabel : UIControl
    {
        public UILabel()
        {
            AutoSize = true;
            TextAlignment = Alignment.TopLeft;
            IsFocusable = false;
            TabStop = false;
        }

        public bool AutoSize { get; set; }
        public bool WordWrap { get; set; }
        public bool AutoEllipsis { get; set; }
        public Alignment TextAlignment { get; set; }
        public HAlignment HorizontalAlignment { get; set; }
        public TextImageRelation TextImageRelation { get; set; }
        public Image Image { get; set; }

        public override Size GetPreferredSize()
        {
            if (AutoSize || Layout.Size.Width == 0 || Layout.Size.Height == 0)
            {
                Size s = MeasureText(Text, Font, WordWrap ? Layout.Size.Width : 0);
                return new Size(Layout.Size.Width > 0 && !AutoSize ? Layout.Size.Width : s.Width, Layout.Size.Height > 0 && !AutoSize ? Layout.Size.Height : s.Height);
            }
            return Layout.Size;
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            Draw.Image(g, Image, r, false, Alignment.MiddleLeft);
            Draw.Text(g, Text, Font, Enabled ? ForeColor : SystemColors.GrayText, r, TextAlignment, WordWrap);
        }
    }

    public class UIButton : UIControl
    {
        public UIButton()
        {
            TextAlignment = Alignment.MiddleCenter;
            ImageAlignment = Alignment.MiddleCenter;
            BorderThickness = 1;
            BorderColor = SystemColors.ControlDark;
        }

        public bool AutoEllipsis { get; set; }
        public bool WordWrap { get; set; }
        public Image Image { get; set; }
        public Alignment ImageAlignment { get; set; }
        public Color ImageTransparentColor { get; set; }
        public Alignment TextAlignment { get; set; }
        public TextImageRelation TextImageRelation { get; set; }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            Rectangle textArea = r;
            if (Image != null)
            {
                Rectangle imageArea = r;
                if (TextImageRelation == TextImageRelation.ImageBeforeText)
                {
                    imageArea = new Rectangle(r.X, r.Y, Math.Min(r.Width, Image.Width + 4), r.Height);
                    textArea = new Rectangle(imageArea.Right, r.Y, r.Width - imageArea.Width, r.Height);
                }
                else if (TextImageRelation == TextImageRelation.ImageAboveText)
                {
                    imageArea = new Rectangle(r.X, r.Y, r.Width, Math.Min(r.Height, Image.Height + 2));
                    textArea = new Rectangle(r.X, imageArea.Bottom, r.Width, r.Height - imageArea.Height);
                }
                DrawImage(g, Image, imageArea, ImageAlignment, ImageTransparentColor);
            }
            if (TextImageRelation != TextImageRelation.ImageOnly)
                Draw.Text(g, Text, Font, Enabled ? ForeColor : SystemColors.GrayText, textArea, TextAlignment, WordWrap);
        }

        internal static void DrawImage(System.Drawing.Graphics g, Image image, Rectangle area, Alignment alignment, Color transparent)
        {
            // An image larger than its area is drawn scaled down to fit it, in its proportions.
            Size size = image.Size;
            if (size.Width > area.Width || size.Height > area.Height)
            {
                double f = Math.Max(0, Math.Min((double)area.Width / size.Width, (double)area.Height / size.Height));
                size = new Size((int)(size.Width * f), (int)(size.Height * f));
            }
            Rectangle place = Draw.Place(area, size, alignment);
            if (transparent.IsEmpty || transparent.A == 0)
            {
                g.DrawImage(image, place);
                return;
            }
            using (System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes())
            {
                attributes.SetColorKey(transparent, transparent);
                g.DrawImage(image, place, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }

    public class UIImage : UIControl
    {
        public UIImage()
        {
            IsFocusable = false;
            TabStop = false;
        }

        public Image Image { get; set; }
        public ImageSizeMode ImageSizeMode { get; set; }
        public Color ImageTransparentColor { get; set; }

        public override Size GetPreferredSize()
        {
            Size s = Layout.Size;
            if ((s.Width == 0 || s.Height == 0) && Image != null)
                return Image.Size;
            return s;
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            if (Image == null)
                return;
            if (ImageSizeMode == ImageSizeMode.StretchImage)
                g.DrawImage(Image, r);
            else
                UIButton.DrawImage(g, Image, r, ImageSizeMode == ImageSizeMode.CenterImage ? Alignment.MiddleCenter : Alignment.TopLeft, ImageTransparentColor);
        }
    }

    /// <summary>An element that holds other elements: they are laid out inside its rectangle.</summary>
    public class UIPanel : UIControl
    {
        private readonly UIElementCollection _children;

        public UIPanel()
        {
            _children = new UIElementCollection(this, null);
            IsFocusable = false;
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public ScrollDirection AllowedScrollDirection { get; set; }
        public ScrollBars ScrollBarsVisibility { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout()
        {
            ApplyLayout();
        }

        public void ResumeLayout(bool performLayout)
        {
            if (performLayout)
                ApplyLayout();
        }

        internal override void SetParent(UIElement parent, IElementHost host)
        {
            base.SetParent(parent, host);
            foreach (UIElement child in _children)
                child.SetParent(this, Host);
        }

        internal override void OnVisibleChanged()
        {
            foreach (UIElement child in _children)
                child.OnVisibleChanged();
        }

        internal override void ArrangeChildren()
        {
            foreach (UIElement child in _children)
            {
                child.SetBounds(child.Layout.Arrange(Bounds.Size, child.GetPreferredSize()));
                child.ArrangeChildren();
            }
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            Region clip = g.Clip;
            g.SetClip(r, System.Drawing.Drawing2D.CombineMode.Intersect);
            foreach (UIElement child in _children)
                child.Render(g);
            g.Clip = clip;
        }

        internal override UIElement HitTest(Point p)
        {
            if (!Visible || !Bounds.Contains(p))
                return null;
            Point inner = new Point(p.X - Bounds.X + ScrollOffset.X, p.Y - Bounds.Y + ScrollOffset.Y);
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                UIElement hit = _children[i].HitTest(inner);
                if (hit != null)
                    return hit;
            }
            return this;
        }
    }

    /// <summary>A panel that lays its children out in equal cells, row by row.</summary>
    public class UIUniformGrid : UIPanel
    {
        public UIUniformGrid()
        {
            Rows = 1;
            Columns = 1;
        }

        public int Rows { get; set; }
        public int Columns { get; set; }

        internal override void ArrangeChildren()
        {
            int columns = Math.Max(1, Columns);
            int rows = Math.Max(1, Math.Max(Rows, (Children.Count + columns - 1) / columns));
            int w = Bounds.Width / columns, h = Bounds.Height / rows;
            int i = 0;
            foreach (UIElement child in Children)
            {
                if (!child.Visible)
                    continue;
                Rectangle cell = new Rectangle((i % columns) * w, (i / columns) * h, w, h);
                Rectangle r = child.Layout.Arrange(cell.Size, child.GetPreferredSize());
                r.Offset(cell.Location);
                child.SetBounds(r);
                child.ArrangeChildren();
                i++;
            }
        }
    }

    public class UICheckBox : UIControl
    {
        private CheckState _state;

        public UICheckBox()
        {
            CheckAlign = Alignment.MiddleLeft;
        }

        public bool AutoSize { get; set; }
        public Alignment CheckAlign { get; set; }

        public bool Checked
        {
            get { return _state != CheckState.Unchecked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        /// <summary>The same as Checked.</summary>
        public bool Check
        {
            get { return Checked; }
            set { Checked = value; }
        }

        public CheckState CheckState
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;
                _state = value;
                EventHandler h = CheckedChanged;
                if (h != null)
                    h(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public event EventHandler CheckedChanged;

        protected override void OnClick(UIMouseEventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }

        public override Size GetPreferredSize()
        {
            Size s = MeasureText(Text, Font, 0);
            return Layout.Size.Width > 0 && Layout.Size.Height > 0 && !AutoSize ? Layout.Size : new Size(s.Width + s.Height + 4, Math.Max(s.Height, 16));
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            int box = Math.Min(Math.Min(r.Height, r.Width), 16);
            Rectangle boxRect = Draw.Place(r, new Size(box, box), CheckAlign);
            ControlPaint.DrawCheckBox(g, boxRect, (_state == CheckState.Checked ? ButtonState.Checked : _state == CheckState.Indeterminate ? ButtonState.Checked | ButtonState.Inactive : ButtonState.Normal) | (Enabled ? 0 : ButtonState.Inactive));
            Rectangle text = boxRect.X == r.X ? new Rectangle(boxRect.Right + 4, r.Y, r.Width - box - 4, r.Height) : new Rectangle(r.X, r.Y, r.Width - box - 4, r.Height);
            Draw.Text(g, Text, Font, ForeColor, text, Alignment.MiddleLeft, false);
        }
    }

    /// <summary>A two-state switch drawn as a sliding button.</summary>
    public class UISwitchButton : UICheckBox
    {
        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            Draw.Fill(g, BackColor, r);
            Rectangle track = new Rectangle(r.Right - Math.Min(r.Width, 50), r.Y + 2, Math.Min(r.Width, 50), r.Height - 4);
            Draw.Fill(g, Checked ? SystemColors.Highlight : SystemColors.ControlDark, track);
            int knob = Math.Min(track.Height, track.Width / 2);
            Draw.Fill(g, SystemColors.ControlLightLight, new Rectangle(Checked ? track.Right - knob : track.X, track.Y + (track.Height - knob) / 2, knob, knob));
            Draw.Text(g, Text, Font, ForeColor, new Rectangle(r.X, r.Y, r.Width - track.Width - 4, r.Height), Alignment.MiddleLeft, false);
        }
    }

    /// <summary>A radio button: checking one unchecks the others of the same Group under the same parent host.</summary>
    public class UIRadioButton : UIControl
    {
        private bool _checked;

        public string Group { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                if (value)
                    UncheckGroup();
                EventHandler h = CheckedChanged;
                if (h != null)
                    h(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public event EventHandler CheckedChanged;

        private void UncheckGroup()
        {
            IEnumerable<UIElement> siblings = Parent is UIPanel ? ((UIPanel)Parent).Children : Host is Controls.UIElementPanelControl ? ((Controls.UIElementPanelControl)Host).Children : null;
            if (siblings == null)
                return;
            foreach (UIRadioButton other in AllRadios(siblings))
                if (other != this && other.Group == Group)
                    other.Checked = false;
        }

        private static IEnumerable<UIRadioButton> AllRadios(IEnumerable<UIElement> elements)
        {
            foreach (UIElement e in elements)
            {
                if (e is UIRadioButton)
                    yield return (UIRadioButton)e;
                if (e is UIPanel)
                    foreach (UIRadioButton r in AllRadios(((UIPanel)e).Children))
                        yield return r;
            }
        }

        protected override void OnClick(UIMouseEventArgs e)
        {
            Checked = true;
            base.OnClick(e);
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            int box = Math.Min(Math.Min(r.Height, r.Width), 16);
            Rectangle boxRect = new Rectangle(r.X, r.Y + (r.Height - box) / 2, box, box);
            ControlPaint.DrawRadioButton(g, boxRect, (_checked ? ButtonState.Checked : ButtonState.Normal) | (Enabled ? 0 : ButtonState.Inactive));
            Draw.Text(g, Text, Font, ForeColor, new Rectangle(boxRect.Right + 4, r.Y, r.Width - box - 4, r.Height), Alignment.MiddleLeft, false);
        }
    }

    /// <summary>A list of items drawn one per line; a click selects an item.</summary>
    public class UIListView : UIControl
    {
        private object _dataSource;
        private int _selectedIndex = -1;

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; _selectedIndex = -1; Invalidate(); }
        }

        private List<object> Items
        {
            get
            {
                List<object> items = new List<object>();
                System.Collections.IEnumerable e = _dataSource as System.Collections.IEnumerable;
                if (e != null)
                    foreach (object o in e)
                        items.Add(o);
                return items;
            }
        }

        public object SelectedItem
        {
            get
            {
                List<object> items = Items;
                return _selectedIndex >= 0 && _selectedIndex < items.Count ? items[_selectedIndex] : null;
            }
            set
            {
                _selectedIndex = Items.IndexOf(value);
                OnSelectedItemChanged();
            }
        }

        public event EventHandler SelectedItemChanged;

        private void OnSelectedItemChanged()
        {
            EventHandler h = SelectedItemChanged;
            if (h != null)
                h(this, EventArgs.Empty);
            Invalidate();
        }

        private int LineHeight
        {
            get { return Font.Height + 6; }
        }

        internal override void OnMouseUp(UIMouseEventArgs e, bool inside)
        {
            if (inside)
            {
                int index = (e.Y - HostBounds.Y) / LineHeight;
                if (index >= 0 && index < Items.Count && index != _selectedIndex)
                {
                    _selectedIndex = index;
                    OnSelectedItemChanged();
                }
            }
            base.OnMouseUp(e, inside);
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            int y = r.Y, i = 0;
            foreach (object item in Items)
            {
                Rectangle line = new Rectangle(r.X, y, r.Width, LineHeight);
                if (i == _selectedIndex)
                    Draw.Fill(g, SystemColors.Highlight, line);
                Draw.Text(g, Convert.ToString(item), Font, i == _selectedIndex ? SystemColors.HighlightText : ForeColor, line, Alignment.MiddleLeft, false);
                y += LineHeight;
                i++;
            }
        }
    }
}
