/*
 * A single filter row: a caption, a value text box with optional pop-up and barcode buttons, an
 * enable checkbox and a search-type button. The owning page passes its callbacks to the
 * constructor and binds a filter item with Init. Taps are forwarded to those callbacks with
 * zero-size rectangles in screen coordinates. The checkbox decides whether the filter is active:
 * checking it restyles the box, focuses it, may show the virtual keyboard and notifies the owner
 * through _FilterSelected. Each text change is validated against the filter item and redraws the
 * error border. Destroy drops the callbacks and the item.
 */
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.State;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.UIElements;
using Resco.UIElements.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AldeLin.List.Filter
{
    public class FilterItemControl : UserControl
    {
        private bool _IsOnRelatedPage;
        private FilterItem _FilterItem;
        /// <summary>
        /// Callbacks held from the constructor until Destroy sets them to null; the button handlers
        /// invoke them without a null check.
        /// </summary>
        private Action<Field, int?, MNRect, ModalDialogState> _PopUpClicked;
        private Action<Field, MNRect> _FilterTypeClicked;
        private Func<FilterItem, MNRect, bool> _BarcodeClicked;
        private Action<FilterItem> _TextFieldClicked;
        private Action<FilterItem, bool> _FilterSelected;
        /// <summary>
        /// Virtual keyboard; it is enabled on focus unless the login setting DisableVirtualKeyboard
        /// is true, and disabled on lost focus.
        /// </summary>
        private InputPanel _InputPanel;

        private IContainer components;
        private UIElementPanelControl _Panel;
        private UILabel _Text;
        private UITextBox _Value;
        private UITextBoxButton _PopUpButton;
        private UICheckBox _EnabledChk;
        private UIButton _SearchTypeBtn;
        private UITextBoxButton _BarcodeButton;

        /// <summary>
        /// The value lives on the filter item rather than in the control, so the getter and setter
        /// both need Init to have run first.
        /// </summary>
        public FilterSearchType SearchType
        {
            get
            {
                return _FilterItem.Filter.SearchType;
            }
            set
            {
                _FilterItem.Filter.SearchType = value;
                ShowHideErrorBorder();
            }
        }

        /// <summary>
        /// False until the caption label paints for the first time after Init; nothing in this
        /// control sets it back to false.
        /// </summary>
        public bool FirstPaintReceived { get; private set; }

        /// <summary>
        /// Does not read _FilterItem, so it runs safely before Init; the checkbox visibility chosen
        /// here is not changed anywhere else in this control.
        /// </summary>
        public FilterItemControl(
            bool isOnRelatedPage,
            bool showEnabledCheckBox,
            Action<Field, int?, MNRect, ModalDialogState> popUpClicked,
            Action<Field, MNRect> filterTypeClicked,
            Func<FilterItem, MNRect, bool> barcodeClicked, Action<FilterItem> textFieldClicked,
            Action<FilterItem, bool> filterSelected,
            InputPanel inputPanel)
        {
            InitializeComponent();

            _IsOnRelatedPage = isOnRelatedPage;
            _EnabledChk.Visible = showEnabledCheckBox;
            _PopUpClicked = popUpClicked;
            _FilterTypeClicked = filterTypeClicked;
            _BarcodeClicked = barcodeClicked;
            _TextFieldClicked = textFieldClicked;
            _FilterSelected = filterSelected;
            _InputPanel = inputPanel;
            ApplyColors();

            ApplyScale();
        }

        /// <summary>
        /// Rescales each child's layout and the control's own 240x70 design size through
        /// MNUserControl.
        /// </summary>
        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(_Text);
            MNUserControl.ApplyLayout(_Value);
            MNUserControl.ApplyLayout(_PopUpButton);
            MNUserControl.ApplyLayout(_BarcodeButton);
            MNUserControl.ApplyLayout(_EnabledChk, false);
            MNUserControl.ApplyLayout(_SearchTypeBtn);
            Size = MNUserControl.GetScaledSize(Size);
        }

        /// <summary>
        /// All display flags and the editable form of the field value are read from the item before
        /// any control is touched.
        /// </summary>
        public void Init(FilterItem filterItem, bool isEnabled)
        {
            _FilterItem = filterItem;

            var text = _FilterItem.Caption;
            var value = _FilterItem.Filter.FieldValue.GetEditable();

            var isBarcodingEnabled = _FilterItem.IsBarcodingEnabled;
            var searchTypeVisible = _FilterItem.FilterTypeVisible;
            var hasEditor = _FilterItem.HasEditor;
            // Styling follows isEnabled at once, while the checkbox itself only changes in the
            // deferred call below.
            EnableDisableValue(isEnabled);

            _Text.Text = text;
            // Unhooked on the first paint, so FirstPaintReceived flips to true only once per Init.
            _Text.Paint += OnPaint;
            _PopUpButton.VisibleMode = hasEditor ? UITextBoxButtonVisibleMode.Always : UITextBoxButtonVisibleMode.Never;
            _BarcodeButton.VisibleMode = isBarcodingEnabled ? UITextBoxButtonVisibleMode.Always : UITextBoxButtonVisibleMode.Never;
            _SearchTypeBtn.Visible = searchTypeVisible;
            // Passing false keeps Init from checking the box or notifying the owner.
            SetSearchType(_FilterItem.Filter.SearchType, false);

            // Deferred until the message loop runs, so the checkbox and text are set after the
            // control exists; setting Checked raises OnEnabledChkCheckedChanged, which calls back
            // into _FilterSelected. The Compact Framework gives a control its window when it is
            // made; here the window is made for the call before the control has a parent.
            if (!IsHandleCreated)
                CreateHandle();
            BeginInvoke((Action)(() =>
            {
                // Checked is set before Text, so OnValueTextChanged sees the final state; when
                // isEnabled is false, the text set next is blanked by that handler.
                _EnabledChk.Checked = isEnabled;
                _Value.Text = value;
                // Puts the caret after the last character, e.g. a value "ABC" leaves
                // SelectionStart at 3.
                _Value.Select(_Value.Text.Length, 0);
            }));
        }

        private void OnPaint(object sender, UIPaintEventArgs e, Rectangle rect)
        {
            FirstPaintReceived = true;
            _Text.Paint -= OnPaint;
        }

        /// <summary>
        /// Reads the checkbox, so right after Init it shows the old state until the deferred call
        /// has run.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _EnabledChk.Checked;
            }
        }

        public string Value
        {
            get
            {
                return _Value.Text;
            }
        }

        /// <summary>
        /// The button's Location is treated as relative to this control; the optional index and the
        /// dialog state are passed as null.
        /// </summary>
        private void OnPopUpButtonClicked(object sender, UIMouseEventArgs e)
        {
            Point pos = PointToScreen(((UITextBoxButton)sender).Location);
            _PopUpClicked(_FilterItem.Field, null, new MNRect(pos.X, pos.Y, 0, 0), null);
        }

        /// <summary>
        /// Runs for programmatic changes as well as taps, e.g. from Init, SetSearchType, SetFocus,
        /// RemoveFocus and DisableAndReset. Unchecking only restyles the box and notifies the
        /// owner.
        /// </summary>
        private void OnEnabledChkCheckedChanged(object sender, EventArgs e)
        {
            EnableDisableValue(_EnabledChk.Checked);
            if (_EnabledChk.Checked)
            {
                _Value.Focus();
                _InputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
            }
            _FilterSelected(_FilterItem, _EnabledChk.Checked);
        }

        private void OnSearchTypeClicked(object sender, UIMouseEventArgs e)
        {
            Point pos = PointToScreen(((UIButton)sender).Location);
            // The popup anchor is raised by the text box height, so it opens above the button
            // rather than below it.
            _FilterTypeClicked(_FilterItem.Field, new MNRect(pos.X, pos.Y - _Value.Height, 0, 0));
        }

        /// <summary>
        /// Public overload that also switches the filter on, unlike the call made from Init.
        /// </summary>
        public void SetSearchType(FilterSearchType filterSearchType)
        {
            SetSearchType(filterSearchType, true);
        }

        public void SetSearchType(FilterSearchType filterSearchType, bool withEnable)
        {
            // Goes through the property, which stores the type on the filter item and refreshes
            // the error border.
            SearchType = filterSearchType;
            _SearchTypeBtn.Text = FilterHelper.GetFilterTypeString(filterSearchType);
            if (withEnable)
            {
                // Checking the box raises OnEnabledChkCheckedChanged, so _FilterSelected is also
                // notified when withEnable is true.
                _EnabledChk.Checked = true;
                EnableDisableValue(true);
                _Value.Focus();
                _InputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
            }
        }

        /// <summary>
        /// Passes the whole filter item and the barcode button's screen position.
        /// </summary>
        private void OnBarcodeButtonClicked(object sender, UIMouseEventArgs e)
        {
            Point pos = PointToScreen(((UITextBoxButton)sender).Location);
            _BarcodeClicked(_FilterItem, new MNRect(pos.X, pos.Y, 0, 0));
        }

        /// <summary>
        /// With replace, the whole text is overwritten; otherwise an empty box takes the value, and
        /// a non-empty one splices it over the selection, e.g. text 12345, selection start 1,
        /// length 2 and value AB give 1AB45. If the filter is unchecked, the text-changed handler
        /// blanks the result.
        /// </summary>
        public void SetBarcode(string value, bool replace)
        {
            if (replace)
            {
                _Value.Text = value;
                _Value.SelectionStart = 0;
            }
            else if (_Value.Text == "")
            {
                _Value.Text = value;
            }
            else
            {
                // Replaces the current selection with the scanned value; with no selection it
                // inserts at the caret.
                _Value.Text = _Value.Text.Substring(0, _Value.SelectionStart) + value + _Value.Text.Substring(_Value.SelectionStart + _Value.SelectionLength);
            }
            // Moves the caret to just after the inserted value; when replace is true
            // SelectionStart was set to 0 first, so the caret lands at the end of the new text.
            _Value.SelectionStart = _Value.SelectionStart + value.Length;
            _Value.SelectionLength = 0;
        }

        /// <summary>
        /// Swaps the barcode button's image for the one ImageHelper.LoadImage returns for the id.
        /// </summary>
        public void SetBarcodeImage(string imageId)
        {
            _BarcodeButton.BackgroundImage = ImageHelper.LoadImage(imageId);
        }

        /// <summary>
        /// Returned rectangles are 10x10 in this control's client coordinates, unlike the screen
        /// coordinates given to the callbacks.
        /// </summary>
        public MNRect GetBarcodeButtonRect()
        {
            var pos = _BarcodeButton.Location;
            return new MNRect(pos.X, _BarcodeButton.Location.Y, 10, 10);
        }
        /// <summary>
        /// Anchored at the right edge of the value box, e.g. X 5 and width 230 give X 235.
        /// </summary>
        public MNRect GetPopUpButtonRect()
        {
            var pos = _Value.Location;
            return new MNRect(pos.X + _Value.Size.Width, _Value.Location.Y, 10, 10);
        }

        public MNRect GetTextFilterTypeButtonRect()
        {
            var pos = _SearchTypeBtn.Location;
            return new MNRect(pos.X, _SearchTypeBtn.Location.Y, 10, 10);
        }

        /// <summary>
        /// SelectedText replaces the current selection, or inserts at the caret when nothing is
        /// selected.
        /// </summary>
        public void SetRelatedValue(string value)
        {
            _Value.SelectedText = value;
        }

        /// <summary>
        /// The box is styled as enabled before the checkbox is checked.
        /// </summary>
        public void SetFocus()
        {
            EnableDisableValue(true);
            if (_EnabledChk.Checked)
            {
                _Value.Focus();
                _InputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
            }
            else
            {
                // When unchecked, the CheckedChanged handler does the focusing and keyboard work
                // instead of this branch.
                _EnabledChk.Checked = true;
            }
        }

        /// <summary>
        /// The text is kept here; it is only blanked on the next text change while the box is
        /// unchecked.
        /// </summary>
        public void RemoveFocus()
        {
            EnableDisableValue(false);
            _EnabledChk.Checked = false;
        }

        public void SetFocusAndSelectionBack()
        {
        }

        /// <summary>
        /// e can be null when called from the focus handler; it is not read. Checking the box first
        /// lets its handler do the focusing and notify the owner before _TextFieldClicked runs.
        /// </summary>
        private void OnValueClicked(object sender, UIMouseEventArgs e)
        {
            if (!_EnabledChk.Checked)
            {
                _EnabledChk.Checked = true;
                EnableDisableValue(true);
            }
            _InputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
            _TextFieldClicked(_FilterItem);
        }

        private void OnValueTextChanged(object sender, EventArgs e)
        {
            // A disabled filter never keeps text; clearing it re-enters this handler once with
            // empty text.
            if (!_EnabledChk.Checked)
            {
                _Value.Text = "";
            }
            // Validation runs on every change so the red border follows the current text.
            _FilterItem.Validate(_Value.Text);
            ShowHideErrorBorder();
        }

        /// <summary>
        /// The non-error colour here is GrayText, while EnableDisableValue uses Black and
        /// WindowFrame for an enabled box, so whichever of the two runs last sets the border.
        /// </summary>
        private void ShowHideErrorBorder()
        {
            _Value.BorderColor = _FilterItem.IsError ? Color.Red : SystemColors.GrayText;
            _Value.FocusedBackground.BorderColor = _FilterItem.IsError ? Color.Red : SystemColors.GrayText;
        }

        /// <summary>
        /// Changes only the look of the box; it does not set the checkbox or the box's Enabled
        /// state, so the box can still take input.
        /// </summary>
        private void EnableDisableValue(bool isEnabled)
        {
            if (isEnabled)
            {
                _Value.BackColor = SystemColors.Window;
                // Error state is re-read here because enabling resets the border colours that
                // ShowHideErrorBorder set.
                _Value.FocusedBackground.BorderColor = _FilterItem.IsError ? Color.Red : SystemColors.WindowFrame;
                _Value.FocusedBackground.BorderThickness = 2;
                _Value.BorderColor = _FilterItem.IsError ? Color.Red : Color.Black;
                _Value.BorderThickness = 1;
                _Value.ForeColor = SystemColors.WindowText;
            }
            else
            {
                _Value.BackColor = Color.Transparent;
                _Value.FocusedBackground.BorderColor = SystemColors.GrayText;
                _Value.FocusedBackground.BorderThickness = 1;
                _Value.BorderThickness = 1;
                _Value.BorderColor = SystemColors.GrayText;
                _Value.ForeColor = SystemColors.GrayText;
            }
        }

        private void OnTextBoxGotFocus(object sender, EventArgs e)
        {
            // Focus from the keyboard or tab is treated like a tap, which also turns the filter
            // on.
            OnValueClicked(sender, null);
        }

        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            // The virtual keyboard is hidden whenever the value field loses focus.
            if (_InputPanel.Enabled)
            {
                _InputPanel.Enabled = false;
            }
        }

        /// <summary>
        /// Reflects the value box's focus only, not the checkbox or the buttons.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return _Value.Focused;
            }
        }

        /// <summary>
        /// Runs after InitializeComponent, so these theme colours replace the designer's fixed back
        /// colour and search-button border.
        /// </summary>
        private void ApplyColors()
        {
            this._SearchTypeBtn.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._SearchTypeBtn.BorderColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            this.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._SearchTypeBtn.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
        }

        /// <summary>
        /// Unchecking first means the cleared text is validated as an unchecked filter and the
        /// owner is told the filter is off.
        /// </summary>
        public void DisableAndReset()
        {
            _EnabledChk.Checked = false;
            _Value.Text = string.Empty;
        }

        public void Destroy()
        {
            // Drops the callbacks and the filter item so the control no longer holds the owning
            // page or item alive.
            _FilterTypeClicked = null;
            _PopUpClicked = null;
            _BarcodeClicked = null;
            _TextFieldClicked = null;
            _FilterSelected = null;
            _FilterItem = null;
            _InputPanel = null;
            // Unhooked here as well, in case the first paint never came.
            _Text.Paint -= OnPaint;
            // The value box loses its focus when the dialog's window goes, after this.
            _Value.LostFocus -= OnTextBoxLostFocus;
        }

        internal void RemoveFilterText(string text)
        {
            if (_Value.Text != null && _Value.Text.Contains(text))
            {
                // Only the first occurrence's position is used for the caret shift, though every
                // occurrence is removed.
                var removedTextIndex = _Value.Text.IndexOf(text);
                _Value.Text = _Value.Text.Replace(text, "");

                // The caret moves back by the removed length only if it was after the removed
                // text, e.g. caret 8, text length 3 at index 2 gives caret 5.
                if (_Value.SelectionStart > removedTextIndex)
                {
                    _Value.SelectionStart =
                        Math.Max(removedTextIndex, _Value.SelectionStart - text.Length);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the element tree: the two text-box buttons are children of _Value rather than the
        /// panel and sit at its right edge. The sizes are design pixels at 96 DPI that ApplyScale
        /// rescales later. The event handlers wired here read _FilterItem, so they expect Init to
        /// have run.
        /// </summary>
        private void InitializeComponent()
        {
            this._Panel = new UIElementPanelControl();
            this._Text = new UILabel();
            this._Value = new UITextBox();
            this._PopUpButton = new UITextBoxButton();
            this._BarcodeButton = new UITextBoxButton();
            this._EnabledChk = new UICheckBox();
            this._SearchTypeBtn = new UIButton();
            this._Panel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _Panel
            // 
            this._Panel.BackColor = Color.Transparent;
            this._Panel.Children.Add(this._Text);
            this._Panel.Children.Add(this._Value);
            this._Panel.Children.Add(this._EnabledChk);
            this._Panel.Children.Add(this._SearchTypeBtn);
            this._Panel.Dock = DockStyle.Fill;
            this._Panel.Name = "_Panel";
            this._Panel.Size = new Size(240, 70);
            // 
            // _Text
            // 
            this._Text.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 9, 0, 0, 56, 15);
            this._Text.Name = "_Text";
            this._Text.Text = "FieldName";
            // 
            // _Value
            // 
            this._Value.Buttons.Add(this._PopUpButton);
            this._Value.Buttons.Add(this._BarcodeButton);
            this._Value.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 5, 32, 5, 0, 230, 32);
            this._Value.Name = "_Value";
            this._Value.TabIndex = 2;
            this._Value.GotFocus += new EventHandler(this.OnTextBoxGotFocus);
            this._Value.TextChanged += new EventHandler(this.OnValueTextChanged);
            this._Value.LostFocus += new EventHandler(this.OnTextBoxLostFocus);
            this._Value.Click += new UIMouseEventHandler(this.OnValueClicked);
            // 
            // _PopUpButton
            // 
            this._PopUpButton.BackColor = Color.Transparent;
            this._PopUpButton.BorderThickness = 0;
            this._PopUpButton.DisabledBackground.BorderColor = Color.Transparent;
            this._PopUpButton.DisabledBackground.BorderThickness = 0;
            this._PopUpButton.HorizontalAlignment = HAlignment.Right;
            this._PopUpButton.BackgroundImage = ImageHelper.GetResourceImage("Resources.pop_up");
            this._PopUpButton.BackgroundImageLayout = (Resco.UIElements.ImageLayout)6;
            this._PopUpButton.ImageIndex = -1;
            this._PopUpButton.Name = "_PopUpButton";
            this._PopUpButton.PressedBackground.BackColor = Color.Transparent;
            this._PopUpButton.PressedImage.Image = ImageHelper.GetResourceImage("Resources.pop_up");
            this._PopUpButton.Size = new Size(32, 32);
            this._PopUpButton.TextImageRelation = (Resco.UIElements.TextImageRelation)4;
            this._PopUpButton.Click += new UIMouseEventHandler(this.OnPopUpButtonClicked);
            // 
            // _BarcodeButton
            // 
            this._BarcodeButton.BackColor = Color.Transparent;
            this._BarcodeButton.BackgroundImage = ImageHelper.GetResourceImage("Resources.barcode");
            this._BarcodeButton.BackgroundImageLayout = (Resco.UIElements.ImageLayout)3;
            this._BarcodeButton.BorderThickness = 0;
            this._BarcodeButton.HorizontalAlignment = HAlignment.Right;
            this._BarcodeButton.ImageIndex = -1;
            this._BarcodeButton.Name = "_BarcodeButton";
            this._BarcodeButton.PressedBackground.BackColor = Color.Transparent;
            this._BarcodeButton.Size = new Size(32, 32);
            this._BarcodeButton.TextImageRelation = (Resco.UIElements.TextImageRelation)4;
            this._BarcodeButton.Click += new UIMouseEventHandler(this.OnBarcodeButtonClicked);
            // 
            // _EnabledChk
            // 
            this._EnabledChk.FocusedBackground.BorderColor = SystemColors.WindowFrame;
            this._EnabledChk.FocusedBackground.BorderThickness = 0;
            this._EnabledChk.Layout = new ElementLayout(HAlignment.Right, VAlignment.Top, 193, 3, 0, 0, 29, 29);
            this._EnabledChk.Name = "_EnabledChk";
            this._EnabledChk.TabIndex = 1;
            this._EnabledChk.CheckedChanged += new EventHandler(this.OnEnabledChkCheckedChanged);
            // 
            // _SearchTypeBtn
            // 
            this._SearchTypeBtn.BackColor = Color.Transparent;
            this._SearchTypeBtn.BorderColor = Color.FromArgb(17, 86, 123);
            this._SearchTypeBtn.BorderThickness = 0;
            this._SearchTypeBtn.DisabledBackground.BorderColor = Color.Transparent;
            this._SearchTypeBtn.DisabledBackground.BorderThickness = -1;
            this._SearchTypeBtn.FocusedBackground.BorderColor = Color.Transparent;
            this._SearchTypeBtn.FocusedBackground.BorderThickness = -1;
            this._SearchTypeBtn.Layout = new ElementLayout(HAlignment.Right, VAlignment.Top, 0, 2, 30, 0, 29, 29);
            this._SearchTypeBtn.Name = "_SearchTypeBtn";
            this._SearchTypeBtn.PressedBackground.BackColor = Color.Transparent;
            this._SearchTypeBtn.RoundedCornerRadius = 5;
            this._SearchTypeBtn.ForeColor = Color.White;
            this._SearchTypeBtn.TabIndex = 3;
            this._SearchTypeBtn.Click += new UIMouseEventHandler(this.OnSearchTypeClicked);
            // 
            // FilterItemControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(225, 242, 251);
            this.Controls.Add(this._Panel);
            this.Name = "FilterItemControl";
            this.Size = new Size(240, 70);
            this._Panel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }
    }
}
