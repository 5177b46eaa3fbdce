// Stand-in for Resco.UIElements' editing elements (Resco MobileForms): UITextBox, UITextBoxButton and
// UIComboBox. Each edits through a real WinForms control that its host control places over the element.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Resco.Drawing;

namespace Resco.UIElements
{
    /// <summary>An element that edits through a WinForms control placed over it by the host.</summary>
    public abstract class UIEditorElement : UIControl
    {
        internal abstract Control Editor { get; }

        /// <summary>The part of the element's host rectangle that the editor covers.</summary>
        internal virtual Rectangle EditorBounds(Rectangle hostBounds)
        {
            return hostBounds;
        }

        internal override void OnHostChanged()
        {
            if (Editor.Parent != null)
                Editor.Parent.Controls.Remove(Editor);
            if (Host != null)
                Host.HostControl.Controls.Add(Editor);
        }

        internal override void OnEnabledChanged()
        {
            Editor.Enabled = Enabled;
        }

        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; Editor.Font = value; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; if (value.A == 255) Editor.BackColor = value; }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; Editor.ForeColor = value; }
        }

        internal void HookEditor()
        {
            Editor.GotFocus += delegate { if (!Focused) OnGotFocus(); };
            Editor.LostFocus += delegate { if (Focused) OnLostFocus(); };
            Editor.KeyDown += delegate(object s, KeyEventArgs e) { base.OnKeyDown(e); };
            Editor.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
            Editor.MouseUp += delegate(object s, MouseEventArgs e) { RaiseClick(new UIMouseEventArgs(e.Button, e.X + Editor.Left, e.Y + Editor.Top)); };
        }

        internal void RaiseClick(UIMouseEventArgs e)
        {
            OnClick(e);
        }

        internal override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
    }

    /// <summary>An image setting of an element's state.</summary>
    public class UIImageInfo
    {
        public Image Image { get; set; }
    }

    public class UITextBoxButtonCollection : Collection<UITextBoxButton>
    {
        private readonly UITextBox _owner;

        internal UITextBoxButtonCollection(UITextBox owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UITextBoxButton item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
            _owner.ApplyLayout();
        }
    }

    /// <summary>A button drawn inside a text box, at its right; its Action works on the box's text.</summary>
    public class UITextBoxButton : UIButton
    {
        public UITextBoxButton()
        {
            VisibleMode = UITextBoxButtonVisibleMode.Always;
            ImageIndex = -1;
            BorderThickness = 0;
            HorizontalAlignment = HAlignment.Right;
        }

        internal UITextBox Owner { get; set; }

        public TextBoxAction Action { get; set; }
        public StateIcon StateIcon { get; set; }
        public HAlignment HorizontalAlignment { get; set; }
        public UITextBoxButtonVisibleMode VisibleMode { get; set; }
        public int ImageIndex { get; set; }
        public UIImageInfo PressedImage { get { return _pressedImage; } }
        private readonly UIImageInfo _pressedImage = new UIImageInfo();

        internal bool IsShownIn(UITextBox box)
        {
            if (!Visible || VisibleMode == UITextBoxButtonVisibleMode.Never)
                return false;
            if (VisibleMode == UITextBoxButtonVisibleMode.WhenNotEmpty || VisibleMode == UITextBoxButtonVisibleMode.IfNonempty)
                return !string.IsNullOrEmpty(box.Text);
            return true;
        }

        internal void Press()
        {
            if (Owner != null && !Owner.ReadOnly)
            {
                if (Action == TextBoxAction.Clear)
                    Owner.Text = string.Empty;
                else if (Action == TextBoxAction.Delete && Owner.Text.Length > 0)
                    Owner.Text = Owner.Text.Substring(0, Owner.Text.Length - 1);
            }
            OnClick(new UIMouseEventArgs(MouseButtons.Left, 0, 0));
        }
    }

    public class UITextBox : UIEditorElement
    {
        private readonly Controls.UITextBoxControl _editor = new Controls.UITextBoxControl();
        private readonly UITextBoxButtonCollection _buttons;
        private UITextBoxCharacterCasing _casing;

        public UITextBox()
        {
            _buttons = new UITextBoxButtonCollection(this);
            _editor.BorderStyle = BorderStyle.None;
            _editor.TextChanged += delegate { OnTextChanged(EventArgs.Empty); Invalidate(); };
            _editor.Enter += delegate { if (!RaiseGettingFocus()) Host?.HostControl.Focus(); };
            HookEditor();
            BorderThickness = 1;
            BorderColor = SystemColors.ControlDark;
            BackColor = SystemColors.Window;
        }

        internal override Control Editor
        {
            get { return _editor; }
        }

        public UITextBoxButtonCollection Buttons
        {
            get { return _buttons; }
        }

        public override string Text
        {
            get { return _editor.Text; }
            set { _editor.Text = value ?? string.Empty; }
        }

        public int MaxLength { get { return _editor.MaxLength; } set { _editor.MaxLength = value; } }
        public bool Multiline { get { return _editor.Multiline; } set { _editor.Multiline = value; } }
        public char PasswordChar { get { return _editor.PasswordChar; } set { _editor.PasswordChar = value; } }
        public bool ReadOnly { get { return _editor.ReadOnly; } set { _editor.ReadOnly = value; } }
        public ScrollBars ScrollBarsVisibility { get { return _editor.ScrollBars; } set { _editor.ScrollBars = value; } }
        public int SelectionStart { get { return _editor.SelectionStart; } set { _editor.SelectionStart = value; } }
        public int SelectionLength { get { return _editor.SelectionLength; } set { _editor.SelectionLength = value; } }
        public string SelectedText { get { return _editor.SelectedText; } set { _editor.SelectedText = value; } }
        public Color DefaultTextColor { get; set; }
        public Font DefaultTextFont { get; set; }

        public Alignment TextAlignment
        {
            get { return _textAlignment; }
            set
            {
                _textAlignment = value;
                int column = (int)value % 3;
                _editor.TextAlign = column == 0 ? HorizontalAlignment.Left : column == 1 ? HorizontalAlignment.Center : HorizontalAlignment.Right;
            }
        }
        private Alignment _textAlignment;

        public UITextBoxCharacterCasing CharacterCasing
        {
            get { return _casing; }
            set
            {
                _casing = value;
                _editor.CharacterCasing = value == UITextBoxCharacterCasing.Upper ? System.Windows.Forms.CharacterCasing.Upper : value == UITextBoxCharacterCasing.Lower ? System.Windows.Forms.CharacterCasing.Lower : System.Windows.Forms.CharacterCasing.Normal;
            }
        }

        public void ScrollToCaret()
        {
            _editor.ScrollToCaret();
        }

        public new void Select()
        {
            Focus();
        }

        public void Select(int start, int length)
        {
            _editor.Select(start, length);
        }

        private int ButtonWidth(Rectangle r)
        {
            int width = 0;
            foreach (UITextBoxButton b in _buttons)
                if (b.IsShownIn(this))
                    width += b.Layout.Size.Width > 0 ? b.Layout.Size.Width : r.Height;
            return width;
        }

        internal override Rectangle EditorBounds(Rectangle hostBounds)
        {
            int inset = Math.Max(BorderThickness, 0) + 1;
            Rectangle r = Rectangle.Inflate(hostBounds, -inset, -inset);
            r.Width -= ButtonWidth(hostBounds);
            if (!Multiline)
                r.Y += Math.Max(0, (r.Height - _editor.PreferredHeight) / 2);
            return r;
        }

        protected override void OnRender(System.Drawing.Graphics g, Rectangle r)
        {
            base.OnRender(g, r);
            int x = r.Right - Math.Max(BorderThickness, 0);
            foreach (UITextBoxButton b in _buttons)
            {
                if (!b.IsShownIn(this))
                    continue;
                int w = b.Layout.Size.Width > 0 ? b.Layout.Size.Width : r.Height;
                x -= w;
                b.SetBounds(new Rectangle(x - r.X, 0, w, r.Height));
                Rectangle br = new Rectangle(x, r.Y, w, r.Height);
                Draw.Fill(g, b.BackColor, br);
                if (b.Image != null)
                    UIButton.DrawImage(g, b.Image, br, Alignment.MiddleCenter, b.ImageTransparentColor);
                else if (b.StateIcon != StateIcon.None || b.Action != TextBoxAction.None)
                    Draw.Text(g, b.Action == TextBoxAction.Delete || b.StateIcon == StateIcon.Delete || b.StateIcon == StateIcon.DeleteText ? "\u2190" : "\u00d7", Font, ForeColor, br, Alignment.MiddleCenter, false);
                else
                    Draw.Text(g, b.Text, Font, b.ForeColor, br, Alignment.MiddleCenter, false);
            }
        }

        internal override void OnMouseUp(UIMouseEventArgs e, bool inside)
        {
            Rectangle r = HostBounds;
            foreach (UITextBoxButton b in _buttons)
            {
                if (inside && b.IsShownIn(this) && new Rectangle(r.X + b.Bounds.X, r.Y, b.Bounds.Width, r.Height).Contains(e.X, e.Y))
                {
                    b.Press();
                    return;
                }
            }
            base.OnMouseUp(e, inside);
        }

        internal override void OnGotFocus()
        {
            base.OnGotFocus();
            if (!_editor.Focused)
                _editor.Focus();
        }
    }

    public class UIComboBox : UIEditorElement
    {
        private readonly ComboBox _editor = new ComboBox();
        private string[] _stringData;

        public UIComboBox()
        {
            _editor.DropDownStyle = ComboBoxStyle.DropDownList;
            _editor.SelectedIndexChanged += delegate
            {
                EventHandler h = SelectedIndexChanged;
                if (h != null)
                    h(this, EventArgs.Empty);
            };
            HookEditor();
        }

        internal override Control Editor
        {
            get { return _editor; }
        }

        public event EventHandler SelectedIndexChanged;

        public string[] StringData
        {
            get { return _stringData; }
            set
            {
                _stringData = value;
                _editor.DataSource = null;
                _editor.Items.Clear();
                if (value != null)
                    _editor.Items.AddRange(value);
            }
        }

        public object DataSource
        {
            get { return _editor.DataSource; }
            set
            {
                _editor.Items.Clear();
                System.Collections.IEnumerable items = value as System.Collections.IEnumerable;
                if (items != null)
                    foreach (object o in items)
                        _editor.Items.Add(o);
            }
        }

        public int SelectedIndex
        {
            get { return _editor.SelectedIndex; }
            set { _editor.SelectedIndex = value; }
        }

        public object SelectedItem
        {
            get { return _editor.SelectedItem; }
            set { _editor.SelectedItem = value; }
        }

        public override string Text
        {
            get { return _editor.Text; }
            set { _editor.Text = value; }
        }

        public bool DroppedDown
        {
            get { return _editor.DroppedDown; }
            set { _editor.DroppedDown = value; }
        }

        internal override Rectangle EditorBounds(Rectangle hostBounds)
        {
            return new Rectangle(hostBounds.X, hostBounds.Y + Math.Max(0, (hostBounds.Height - _editor.Height) / 2), hostBounds.Width, hostBounds.Height);
        }
    }
}
