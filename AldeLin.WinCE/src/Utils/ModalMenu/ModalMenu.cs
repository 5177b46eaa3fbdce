/*
 * A borderless popup form that lists menu items and is placed near a given rectangle. Show builds
 * the controls, adds one row per item with the item as the row Tag, widens the form to fit the
 * longest title, scales it, and places it on the screen. An item is chosen by a tap (ButtonClick)
 * or from outside through MoveFocus and PressMenuItem. Both paths pass the tagged item to the
 * callback and then call Destroy. Destroy drops the callback, unhooks LostFocus and closes the
 * form. Losing focus also calls Destroy, without choosing an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.Controls.AdvancedList;
using System.Drawing;

namespace AldeLin.Utils.ModalMenu
{
    public class ModalMenu : Form
    {
        private IContainer components;
        private AdvancedList _Items;
        private RowTemplate _Template;
        private RowTemplate _TemplateFocused;
        private ButtonCell menuItem;
        private ButtonCell focusedMenuItem;

        private Action<MNMenuItem> _ItemSelected;
        /// <summary>
        /// Index of the highlighted row. MoveFocus keeps it between 0 and DataRows.Count - 1.
        /// </summary>
        private int _SelectedIndex;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this._Items = new Resco.Controls.AdvancedList.AdvancedList();
            this._Template = new Resco.Controls.AdvancedList.RowTemplate();
            this._TemplateFocused = new Resco.Controls.AdvancedList.RowTemplate();
            this.menuItem = new Resco.Controls.AdvancedList.ButtonCell();
            this.focusedMenuItem = new Resco.Controls.AdvancedList.ButtonCell();
            this.SuspendLayout();
            // 
            // _Items
            // 
            this._Items.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this._Items.BackColor = System.Drawing.Color.White;
            this._Items.DataRows.Clear();
            this._Items.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Items.GridColor = System.Drawing.Color.Black;
            this._Items.Location = new System.Drawing.Point(0, 0);
            this._Items.Name = "_Items";
            this._Items.Size = new System.Drawing.Size(123, 175);
            this._Items.TabIndex = 0;
            this._Items.Templates.Add(this._Template);
            this._Items.Templates.Add(this._TemplateFocused);
            this._Items.CustomizeCell += _Items_CustomizeCell;
            this._Items.ButtonClick += OnItemSelected;
            this._Items.LostFocus += this.OnLostFocus;
            //
            // _Template
            //
            this._Template.CellTemplates.Add(this.menuItem);
            this._Template.ForeColor = System.Drawing.Color.Black;
            this._Template.Name = "_Template";
            // 
            // rowTemplateFocused
            // 
            this._TemplateFocused.CellTemplates.Add(this.focusedMenuItem);
            this._TemplateFocused.BackColor = System.Drawing.Color.FromArgb(255, 125, 175);
            this._TemplateFocused.ForeColor = System.Drawing.Color.Black;
            this._TemplateFocused.Name = "rowTemplateFocused";
            // 
            // menuItem
            // 
            this.menuItem.BackColor = System.Drawing.Color.LightSteelBlue;
            this.menuItem.CellSource.ColumnIndex = 1;
            this.menuItem.CustomizeCell = true;
            this.menuItem.DesignName = "menuItem";
            this.menuItem.Location = new System.Drawing.Point(0, 0);
            this.menuItem.PressedBackColor = System.Drawing.Color.Lime;
            this.menuItem.Selectable = true;
            this.menuItem.Size = new System.Drawing.Size(-1, 16);
            // 
            // focusedMenuItem
            // 
            this.focusedMenuItem.BackColor = System.Drawing.Color.DarkBlue;
            this.focusedMenuItem.ForeColor = System.Drawing.Color.White;
            this.focusedMenuItem.CellSource.ColumnIndex = 1;
            this.focusedMenuItem.CustomizeCell = true;
            this.focusedMenuItem.DesignName = "focusedMenuItem";
            this.focusedMenuItem.Location = new System.Drawing.Point(0, 0);
            this.focusedMenuItem.PressedBackColor = System.Drawing.Color.Lime;
            this.focusedMenuItem.Selectable = true;
            this.focusedMenuItem.Size = new System.Drawing.Size(-1, 16);
            // 
            // ModalMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(123, 175);
            this.ControlBox = false;
            this.Controls.Add(this._Items);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModalMenu";
            this.Text = "AldeLin";
            this.ResumeLayout(false);
        }
        public void Show(MNRect rect, IList<MNMenuItem> items, Action<MNMenuItem> itemSelected, bool shortcutEnabled)
        {
            // The controls are built here rather than in a constructor, so each instance can be
            // shown only once. A second call would create a second set of controls.
            InitializeComponent();

            _ItemSelected = itemSelected;
            var pcitemMenu = new Mapping("menuItem");

            //Poor solution to dynamically resize the opup, a better one is necessary to demonstrate the character of the width sizzes
            string stringMaxLenght = String.Empty;

            foreach (MNMenuItem item in items)
            {
                // Uses row template 1 (the focused style) when shortcutEnabled is true, otherwise
                // template 0. The title is the only data value, and _Items_CustomizeCell copies it
                // into the button text.
                _Items.DataRows.Add(new Row(0, shortcutEnabled ? 1 : 0, new object[] { item.Title }, pcitemMenu)
                {
                    Tag = item
                });
                // Picks the title with the most characters; when two titles tie, the first one is
                // kept.
                if (stringMaxLenght.Length < item.Title.Length)
                {
                    stringMaxLenght = item.Title;
                }
            }

            Graphics gp = this.CreateGraphics();
            SizeF size;
            try
            {
                size = gp.MeasureString(stringMaxLenght, this.menuItem.TextFont);
            }
            finally
            {
                gp.Dispose();
            }

            // The width only grows, and it gets 20 pixels of padding beyond the measured text.
            if (size.Width > this.Size.Width)
            {
                this.Width = Convert.ToInt16(size.Width) + 20;
            }
            //END Poor solution

            ApplyColors();
            ApplyScale();

            bool openRight = true;
            bool openDown = true;

            double popupX = rect.X + rect.Width/2;
            double popupY = rect.Y + rect.Height/2;

            // If the form would run past the right screen edge from the anchor point, it opens to
            // the left so that its right edge sits at the anchor. For example, with a 240-wide
            // screen, a width of 123 and an anchor at 150: 273 > 240, so indentX becomes 27.
            if (popupX + Width > Screen.PrimaryScreen.Bounds.Width)
            {
                openRight = false; //Open to the left
            }

            if (popupY + Height > Screen.PrimaryScreen.Bounds.Height)
            {
                openDown = false; //Open upwards
            }

            double indentX = openRight ? popupX : popupX - Width;
            double indentY = openDown ? popupY : popupY - Height;

            // Keeps at least a 10-pixel margin from the left and top screen edges.
            if (indentX < 10)
            {
                indentX = 10;
            }

            if (indentY < 10)
            {
                indentY = 10;
            }

            // If adding indentY to the form's current Y would push its bottom below the screen,
            // indentY is used as an absolute position; otherwise it is added to the current Y.
            if ((Screen.PrimaryScreen.Bounds.Height < Location.Y + indentY + Height))
            {
                Location = new Point(Convert.ToInt32(indentX), Convert.ToInt32(indentY));
            }
            else
            {
                Location = new Point(Convert.ToInt32(indentX), Location.Y + Convert.ToInt32(indentY));
            }
            _SelectedIndex = 0;
            // Highlights the first row to match _SelectedIndex = 0.
            _Items.DataRows[0].Selected = true;
            _Items.Focus();
        }

        private void ApplyColors()
        {
            menuItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            menuItem.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            focusedMenuItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            focusedMenuItem.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }

        private void ApplyScale()
        {
            MNUserControl.ApplyTemplateScale(_Template);
            MNUserControl.ApplyTemplateScale(_TemplateFocused);
            MNUserControl.ApplyTemplateCellScale(menuItem);
            MNUserControl.ApplyTemplateCellScale(focusedMenuItem);
            // Height is the number of rows times the template height plus one pixel per row. For
            // example, 5 rows of 32 give 165. It is capped at the screen height minus 20.
            Width = MNUserControl.Scale * Width;
            Height = _Items.DataRows.Count*_Template.Height + _Items.DataRows.Count;
            if (Height > Screen.PrimaryScreen.Bounds.Height - 20)
            {
                Height = Screen.PrimaryScreen.Bounds.Height - 20;
            }
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            // Tapping elsewhere closes the menu without calling the callback.
            Destroy();
        }

        private void OnItemSelected(object sender, CellEventArgs e)
        {
            if (_ItemSelected != null)
            {
                _ItemSelected((MNMenuItem)e.DataRow.Tag);
            }

            Destroy();
        }

        #region Move focus and action key
        public void PressMenuItem()
        {
            // Uses the list's selected row. If no callback is set, nothing is called and the form
            // stays open.
            if (_ItemSelected != null)
            {
                _ItemSelected(((MNMenuItem)_Items.SelectedRow.Tag));
                Destroy();
            }
        }

        #region CustomizeRowEvent

        private void _Items_CustomizeCell(object sender, CustomizeCellEventArgs e)
        {
            // Only ButtonCells take the row's first string as their text.
            if (!(e.Cell is ButtonCell))
                return;
            
            ((ButtonCell)e.Cell).Text =  e.DataRow.StringData[0];

        }
        #endregion

        public bool MoveFocus(bool up)
        {
            // At either end the method returns false without moving, so the selection does not
            // wrap around.
            if ((up && _SelectedIndex == 0)
                || (!up && _SelectedIndex >= _Items.DataRows.Count - 1))
            {
                return false;
            }

            if (!up)
            {
                _SelectedIndex++;
            }
            else
            {
                _SelectedIndex--;
            }

            _Items.DataRows[_SelectedIndex].Selected = true;
            return true;
        }
        #endregion

        public void Destroy()
        {
            _ItemSelected = null;
            // The handler is removed before Close so that losing focus while the form closes does
            // not call Destroy a second time.
            _Items.LostFocus -= OnLostFocus;
            Close();
        }
    }
}
