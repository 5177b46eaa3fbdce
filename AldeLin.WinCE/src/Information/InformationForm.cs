/*
 * Information page whose two buttons pass their clicks to actions the caller supplies. The
 * constructor builds the controls, then applies resources, theme colors and layout scaling, in
 * that order. The callbacks are stored by Init or by the two setters, run by the click handlers
 * only when set, and cleared by Destroy so the form keeps no references to them.
 */
using System;
using System.Windows.Forms;
using AldeLin.Utils;

namespace AldeLin.Information
{
    public partial class InformationForm : MNUserControl, IInformationView
    {
        private Action _UrlClicked;
        private Action _MailClicked;

        /// <summary>
        /// Set only through Init and exposed read-only; nothing on the form changes it.
        /// </summary>
        private bool _IsChecked;

        public InformationForm()
        {
            InitializeComponent();
            ResourceHandler resHandler = new ResourceHandler(this);
            resHandler.ApplyResources();
            ApplyColors();
            ApplyScale();
        }

        /// <summary>
        /// Each label and button goes through the shared layout helper; touchPanel1 is not
        /// included.
        /// </summary>
        void ApplyScale()
        {
            MNUserControl.ApplyLayout(label3);
            MNUserControl.ApplyLayout(button2);
            MNUserControl.ApplyLayout(btnWEB);
            MNUserControl.ApplyLayout(label4);
            MNUserControl.ApplyLayout(label1);
            MNUserControl.ApplyLayout(label2);
            MNUserControl.ApplyLayout(label5);
        }

        public void SetUrlButtonClicked(Action urlClicked)
        {
            _UrlClicked = urlClicked;
        }

        public void SetMailButtonClicked(Action mailClicked)
        {
            _MailClicked = mailClicked;
        }

        void OnUrlClicked(object sender, EventArgs e)
        {
            if (_UrlClicked != null)
            {
                _UrlClicked();
            }
        }

        void OnMailClicked(object sender, EventArgs e)
        {
            if (_MailClicked != null)
            {
                _MailClicked();
            }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
        }

        /// <summary>
        /// Replaces any callbacks set earlier through SetUrlButtonClicked or SetMailButtonClicked,
        /// including with null.
        /// </summary>
        public void Init(bool isChecked, Action webClickAction, Action mailClickAction)
        {
            _IsChecked = isChecked;
            _UrlClicked = webClickAction;
            _MailClicked = mailClickAction;
        }

        void ApplyColors()
        {
            // Replaces the fixed colors set in InitializeComponent with theme colors.
            touchPanel1.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            btnWEB.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            btnWEB.ForeColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
            button2.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            button2.ForeColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
        }

        public override void Destroy()
        {
            // The base class is destroyed first, then the callbacks are dropped, so later clicks
            // do nothing.
            base.Destroy();
            _UrlClicked = null;
            _MailClicked = null;
        }
    }
}
