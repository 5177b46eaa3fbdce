/*
 * Boolean editor view backed by a single checkbox; the constructor builds the layout, applies the
 * window background colour and scales the checkbox. Init and IsChecked read and write the checkbox
 * directly, so the control holds no state of its own.
 */
using System.Windows.Forms;
using AldeLin.Utils;

namespace AldeLin.Card.ModifyControl
{
    public partial class BoolControl : MNUserControl, IBooleanEditorView
    {
        public BoolControl()
        {
            InitializeComponent();
            ApplyColors();
            ApplyScale();
        }

        private void ApplyScale()
        {
            ApplyLayout(_CheckBox);
        }

        public bool IsChecked
        {
            get
            {
                return _CheckBox.Checked;
            }
            set
            {
                _CheckBox.Checked = value;
            }
        }

        public void Init(bool isChecked, string text)
        {
            _CheckBox.Checked = isChecked;
            _CheckBox.Text = text;
        }

        private void ApplyColors()
        {
            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }
    }
}
