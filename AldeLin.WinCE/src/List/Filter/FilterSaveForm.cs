/*
 * Lets the user type a name for a filter and mark it as the default. The owner fills the fields
 * through Init or the properties and registers OK and Cancel callbacks, and the OK handler passes
 * the typed name and checkbox state to the OK callback. The on-screen keyboard is enabled only
 * while the name box has focus, unless a login setting disables it. Destroy drops both callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Resco.UIElements;

namespace AldeLin.List.Filter
{
    public partial class FilterSaveForm : MNUserControl, IFilterSaveView
    {
        private Action<string, bool> _OKClicked;

        private Action _CancelClicked;

        public FilterSaveForm()
        {
            // The controls must exist before resources can be applied and layouts scaled, so this
            // call has to run first.
            InitializeComponent();

            new ResourceHandler(this).ApplyResources();
            ApplyScale();
        }

        private void ApplyScale()
        {
            ApplyLayout(this.uiLabel2);
            ApplyLayout(this.txtNewFilterName);
            // The clear button is sized by a fixed Size rather than an element layout, so it is
            // scaled through its size instead of ApplyLayout.
            this.btnDeleteFavoriteName.Size = GetScaledSize(this.btnDeleteFavoriteName.Size);
            ApplyLayout(this.chkDefaultFilter);
            ApplyLayout(this.uiLabel1);
        }

        #region IFilterSaveView members

        public void SetCancelClicked(Action delCancel)
        {
            _CancelClicked = delCancel; 
        }

        public void SetOKClicked(Action<string, bool> delOK)
        {
            _OKClicked = delOK;
        }

        /// <summary>
        /// Filter name
        /// </summary>
        public string Name 
        { 
            get 
            { 
                return this.txtNewFilterName.Text; 
            }
            set
            {
                this.txtNewFilterName.Text = value;
            }
        }

        public bool IsDefault 
        { 
            get 
            {
                return this.chkDefaultFilter.Checked;
            }
            set 
            {
                this.chkDefaultFilter.Checked = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Both click handlers do nothing when no callback has been registered.
        /// </summary>
        void btnCancel_Click(object sender, UIMouseEventArgs e)
        {
            if (_CancelClicked != null)
                _CancelClicked(); 
        }

        private void btnOK_Click(object sender, UIMouseEventArgs e)
        {
            if (_OKClicked != null)
                _OKClicked(this.Name, this.IsDefault); 
        }

        private void txtNewFilterName_GotFocus(object sender, EventArgs e)
        {
            // The setting defaults to false, so the keyboard is enabled unless
            // DisableVirtualKeyboard is stored as true for the current login.
            inputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
        }

        private void txtNewFilterName_LostFocus(object sender, EventArgs e)
        {
            // Turns the keyboard off whenever the name box loses focus, so it is never left
            // showing after editing ends.
            if (inputPanel.Enabled)
                inputPanel.Enabled = false;
        }

        #endregion

        public void Init(string name, bool isDefault, string description)
        {
            this.Name = name;
            this.IsDefault = isDefault;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clearing the callbacks releases this view's references to the owner's handlers.
            _CancelClicked = null;
            _OKClicked = null;
        }
    }
}
