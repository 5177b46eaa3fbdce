// Stand-in for Resco.UIElements.Controls (Resco MobileForms): the WinForms controls that host
// UIElements. UIElementPanelControl lays out, draws and scrolls its Children and routes the mouse and
// keys to them; UITextBoxControl is the edit box under a UITextBox.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.UIElements.Controls
{
    /// <summary>The WinForms edit box that a UITextBox edits through.</summary>
    public class UITextBoxControl : TextBox
    {
    }

    public class UIElementControl : Control, IElementHost
    {
        private int _suspend;
        private UIElement _pressed;
        private UIElement _focused;

        public UIElementControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, true);
        }

        Control IElementHost.HostControl
        {
            get { return this; }
        }

        /// <summary>The elements laid out at the top level of this control.</summary>
        internal virtual IEnumerable<UIElement> RootElements
        {
            get { yield break; }
        }

        /// <summary>How far the content is scrolled.</summary>
        internal virtual Point ScrollOrigin
        {
            get { return Point.Empty; }
        }

        public void SuspendElementLayout()
        {
            _suspend++;
        }

        public void ResumeElementLayout()
        {
            ResumeElementLayout(true);
        }

        public void ResumeElementLayout(bool performLayout)
        {
            if (_suspend > 0)
                _suspend--;
            if (_suspend == 0)
                ((IElementHost)this).RelayoutElements();
        }

        void IElementHost.InvalidateElement(UIElement element)
        {
            if (IsHandleCreated || Visible)
                Invalidate(ToClient(element.HostBounds));
        }

        private Rectangle ToClient(Rectangle r)
        {
            r.Offset(-ScrollOrigin.X, -ScrollOrigin.Y);
            return r;
        }

        void IElementHost.RelayoutElements()
        {
            if (_suspend > 0)
                return;
            ArrangeElements();
            PlaceEditors(RootElements);
            Invalidate();
        }

        internal virtual void ArrangeElements()
        {
            Size area = ClientSize;
            foreach (UIElement e in RootElements)
            {
                e.SetBounds(e.Layout.Arrange(area, e.GetPreferredSize()));
                e.ArrangeChildren();
            }
        }

        private void PlaceEditors(IEnumerable<UIElement> elements)
        {
            foreach (UIElement e in elements)
            {
                UIEditorElement editor = e as UIEditorElement;
                if (editor != null)
                {
                    editor.Editor.Bounds = ToClient(editor.EditorBounds(editor.HostBounds));
                    editor.Editor.Visible = editor.IsShown;
                }
                UIPanel panel = e as UIPanel;
                if (panel != null)
                    PlaceEditors(panel.Children);
            }
        }

        void IElementHost.FocusElement(UIElement element)
        {
            if (_focused == element)
                return;
            if (!element.RaiseGettingFocus())
                return;
            UIElement old = _focused;
            _focused = element;
            if (old != null)
                old.OnLostFocus();
            if (!(element is UIEditorElement))
                Focus();
            element.OnGotFocus();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (_suspend == 0)
            {
                ArrangeElements();
                PlaceEditors(RootElements);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.TranslateTransform(-ScrollOrigin.X, -ScrollOrigin.Y);
            foreach (UIElement element in RootElements)
                element.Render(e.Graphics);
            e.Graphics.ResetTransform();
        }

        private UIElement HitTest(Point client)
        {
            Point p = new Point(client.X + ScrollOrigin.X, client.Y + ScrollOrigin.Y);
            List<UIElement> roots = new List<UIElement>(RootElements);
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                UIElement hit = roots[i].HitTest(p);
                if (hit != null)
                    return hit;
            }
            return null;
        }

        private UIMouseEventArgs ToElementArgs(MouseEventArgs e)
        {
            return new UIMouseEventArgs(e.Button, e.X + ScrollOrigin.X, e.Y + ScrollOrigin.Y);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _pressed = HitTest(e.Location);
            if (_pressed != null && _pressed.Enabled)
            {
                if (_pressed.IsFocusable)
                    ((IElementHost)this).FocusElement(_pressed);
                _pressed.OnMouseDown(ToElementArgs(e));
            }
            else
            {
                _pressed = null;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            UIElement pressed = _pressed;
            _pressed = null;
            if (pressed != null)
                pressed.OnMouseUp(ToElementArgs(e), HitTest(e.Location) == pressed);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            if (_focused != null)
                _focused.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled && _focused != null)
                _focused.OnKeyPress(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Enter || base.IsInputKey(keyData);
        }
    }

    public class UIElementPanelControl : UIElementControl
    {
        private readonly UIElementCollection _children;
        private readonly VScrollBar _scrollBar = new VScrollBar();
        private ScrollBars _scrollBarsVisibility = ScrollBars.Vertical;

        public UIElementPanelControl()
        {
            _children = new UIElementCollection(null, this);
            _scrollBar.Dock = DockStyle.Right;
            _scrollBar.Visible = false;
            _scrollBar.ValueChanged += delegate { ArrangeElements(); Invalidate(); PerformLayout(); };
            Controls.Add(_scrollBar);
            AllowedScrollDirection = ScrollDirection.Vertical;
            BackColor = SystemColors.Window;
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        internal override IEnumerable<UIElement> RootElements
        {
            get { return _children; }
        }

        internal override Point ScrollOrigin
        {
            get { return new Point(0, _scrollBar.Visible ? _scrollBar.Value : 0); }
        }

        public ScrollDirection AllowedScrollDirection { get; set; }
        public ScrollBarsMode ScrollBarsMode { get; set; }
        public int BorderThickness { get; set; }

        public ScrollBars ScrollBarsVisibility
        {
            get { return _scrollBarsVisibility; }
            set { _scrollBarsVisibility = value; PerformLayout(); }
        }

        public int VerticalScrollBarSize
        {
            get { return _scrollBar.Width; }
            set { _scrollBar.Width = Math.Max(value, 1); }
        }

        internal override void ArrangeElements()
        {
            base.ArrangeElements();
            int bottom = 0;
            foreach (UIElement e in _children)
                if (e.Visible)
                    bottom = Math.Max(bottom, e.Bounds.Bottom + e.Layout.BottomMargin);
            bool scroll = bottom > ClientSize.Height && (AllowedScrollDirection & ScrollDirection.Vertical) != 0 && ScrollBarsVisibility != ScrollBars.None && ScrollBarsMode != ScrollBarsMode.Never;
            if (scroll)
            {
                _scrollBar.Maximum = bottom;
                _scrollBar.LargeChange = Math.Max(1, ClientSize.Height);
                _scrollBar.SmallChange = Math.Max(1, Font.Height);
            }
            _scrollBar.Visible = scroll;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!_scrollBar.Visible)
                return;
            int value = _scrollBar.Value - e.Delta / 120 * _scrollBar.SmallChange * 3;
            _scrollBar.Value = Math.Max(_scrollBar.Minimum, Math.Min(value, _scrollBar.Maximum - _scrollBar.LargeChange + 1));
        }
    }
}
