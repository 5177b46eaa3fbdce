/*
 * Shows a modal dialog as a Windows Forms form whose buttons are main-menu items. Init places the
 * content view and registers each button with ModalFormHelper, which maps the menu item back to
 * its ModalDialogButton. On a click, the button's NoCloseAction can veto closing. Otherwise the
 * helper records the button and closes the form. The form's Closed event then hands the form, the
 * pressed button and all buttons to the closed delegate before references are released.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AldeLin.Controls;
using AldeLin.ViewModelController;
using Resco.Controls.AdvancedList;

namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// Wrapper around the Form, that handles the common logic
    /// </summary>
    class ModalFormHelper
    {
        private Action<Form, ModalDialogButton, IList<ModalDialogButton>> _ClosedDelegate;
        private ModalDialogButton _CloseButton;
        /// <summary>
        /// Keyed by the menu item so a click can be traced back to its button; adding the same item
        /// again replaces its entry.
        /// </summary>
        private Dictionary<System.ComponentModel.Component, ModalDialogButton> _Buttons = new Dictionary<System.ComponentModel.Component, ModalDialogButton>();
        private Form _Form;

        public List<ModalDialogButton> Buttons
        {
            // Returns a new list each time, so callers cannot change the registered set.
            get { return _Buttons.Values.ToList(); }
        }


        public ModalFormHelper(Action<Form, ModalDialogButton, IList<ModalDialogButton>> closedDelegate, Form form)
        {
            _ClosedDelegate = closedDelegate;
            _Form = form;
        }


        public void AddButton(System.ComponentModel.Component uiButton, ModalDialogButton button)
        {
            _Buttons[uiButton] = button;
        }


        public void OnButtonClicked(System.ComponentModel.Component uiButton)
        {
            // The component must have been added through AddButton, or the dictionary lookup
            // throws.
            OnButtonClicked(_Buttons[uiButton]);
        }


        public void OnButtonClicked(ModalDialogButton button)
        {
            if (button.NoCloseAction != null)
            {
                if (!button.NoCloseAction(null))
                {
                    return;     // The application logic decided, that we should not close the modal dialog
                }
            }

            // After OnClosed _Form is null, so a click that arrives once the dialog has closed
            // does nothing.
            if (_Form == null || _Form.IsDisposed)
            {
                return;
            }

            _CloseButton = button;
            _Form.Close();
        }

        /// <summary>
        /// _CloseButton is null when the form was closed without a button click, for example
        /// through CloseDialog.
        /// </summary>
        public void OnClosed()
        {
            _ClosedDelegate(_Form, _CloseButton, _Buttons.Values.ToList());
            _ClosedDelegate = null;     // For GC
            _Form = null;
            _CloseButton = null;
        }
    }


    /// <summary>
    /// Modal Dialog implementation that uses the .NET Form class
    /// </summary>
    public class ModalDialogForm : Form, IModalDialog, ICloseableDialog
    {
        ModalFormHelper _ModalFormHelper;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu _Menu;
        private AldeLin.Controls.HeaderControl _Header;
        private System.Windows.Forms.Panel _ContentPanel;

        public List<ModalDialogButton> Buttons
        {
            get { return _ModalFormHelper.Buttons; }
        }


        public ModalDialogForm(Action<Form, ModalDialogButton, IList<ModalDialogButton>> closedDelegate)
        {
            InitializeComponent();

            // The helper must exist before Init, which registers the buttons with it.
            _ModalFormHelper = new ModalFormHelper(closedDelegate, this);
            ApplyColors();

            MNUserControl.ApplyLayout(_Header);

        }

        /// <summary>
        /// The title goes in the header, which is hidden without one; the content view fills the
        /// panel and each button becomes a menu item.
        /// </summary>
        public void Init(string title, IList<ModalDialogButton> buttons, IViewBase contentView)
        {
            _Header.Title = title;
            _Header.Visible = !string.IsNullOrEmpty(title);

            // The content view must be a Control, or the cast throws.
            var content = (Control)contentView;
            content.Dock = DockStyle.Fill;
            _ContentPanel.Controls.Add(content);

            if (buttons != null)
            {
                foreach (var button in buttons)
                {
                    var item = new MenuItem { Text = button.Text };
                    item.Click += OnButtonClicked;
                    _Menu.MenuItems.Add(item);
                    _ModalFormHelper.AddButton(item, button);
                }
            }
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            _ModalFormHelper.OnButtonClicked((System.ComponentModel.Component)sender);
        }

        public void OnButtonClicked(ModalDialogButton button)
        {
            _ModalFormHelper.OnButtonClicked(button);

        }

        /// <summary>
        /// Runs the closed delegate first, while the helper still holds the pressed button, and
        /// then releases the helper, the menu handlers and the header.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            _ModalFormHelper.OnClosed();

            _ModalFormHelper = null;

            foreach (MenuItem item in _Menu.MenuItems)
            {
                item.Click -= OnButtonClicked;
            }
            _Menu.MenuItems.Clear();

            _Header.Destroy();
            _Header = null;
        }

        /// <summary>
        /// Searches the control tree depth-first and returns the first AdvancedList found, or null.
        /// </summary>
        Control GetAdvancedList(Control.ControlCollection controls)
        {
            foreach (Control c in controls)
            {
                if (c is AdvancedList)
                {
                    return c;
                }

                var res = GetAdvancedList(c.Controls);
                if (res != null)
                {
                    return res;
                }

            }

            return null;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// Replaces the fixed designer colors with the theme's page background.
        /// </summary>
        private void ApplyColors()
        {
            _ContentPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);

            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
        }

        public void CloseDialog()
        {
            Close();
        }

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
            this._Menu = new System.Windows.Forms.MainMenu();
            this._ContentPanel = new System.Windows.Forms.Panel();
            this._Header = new AldeLin.Controls.HeaderControl();
            this.SuspendLayout();
            // 
            // _ContentPanel
            // 
            this._ContentPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            this._ContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ContentPanel.Location = new System.Drawing.Point(0, 36);
            this._ContentPanel.Name = "_ContentPanel";
            this._ContentPanel.Size = new System.Drawing.Size(238, 259);
            // 
            // _Header
            // 
            this._Header.Dock = System.Windows.Forms.DockStyle.Top;
            this._Header.IsButtonsVisible = false;
            this._Header.IsOfflineIconVisible = false;
            this._Header.IsBackgroundSyncInProgress = false;
            this._Header.Location = new System.Drawing.Point(0, 0);
            this._Header.Name = "_Header";
            this._Header.Size = new System.Drawing.Size(238, 36);
            this._Header.TabIndex = 0;
            // 
            // ModalDialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.ControlBox = false;
            this.Controls.Add(this._ContentPanel);
            this.Controls.Add(this._Header);
            this.MaximizeBox = false;
            this.Menu = this._Menu;
            this.MinimizeBox = false;
            this.Name = "ModalDialogForm";
            this.Text = "AldeLin";
            this.Closed += new System.EventHandler(this.OnClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// These explicit implementations route the interface calls to Form's own ShowDialog and
        /// Show.
        /// </summary>
        DialogResult IModalDialog.ShowDialog()
        {
            return base.ShowDialog();
        }

        void IModalDialog.Show()
        {
            base.Show();
        }
    }

}
