/*
 * Shows the print options: a button naming the chosen printer, a copies box and a
 * do-not-show-again check box. Init must run first; it stores the printer names and the context
 * callback, fills the copies box and selects the default printer. A tap on the button hands its
 * rectangle to the callback, after which SelectPrinter takes the picked index, and the Selected
 * properties and DontShowAgain read the choices back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Printer
{
    /// <summary>
    /// The print dialog's content: the printer (a tap offers the saved printers), the number of copies and
    /// "do not show this again".
    /// </summary>
    public class PrintQuantityForm : MNUserControl, IPrintQuantityView
    {
        private readonly UIElementPanelControl _Panel = new UIElementPanelControl();
        private readonly UILabel _LblPrinters = new UILabel();
        private readonly UIButton _PrinterButton = new UIButton();
        private readonly UITextBox _QuantityTextBox = new UITextBox();
        private readonly UICheckBox _DontShowAgainCheckBox = new UICheckBox();
        private List<string> _Printers;
        private int _SelectedIndex;
        private Action<MNRect> _ContextAction;

        public PrintQuantityForm()
        {
            _LblPrinters.AutoSize = false;
            _LblPrinters.Text = AldeLin.Resources.Strings.Strings.PRINT_PRINTERS;
            _LblPrinters.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 5, 0, 0, 228, 22);
            _PrinterButton.Name = "_PrinterButton";
            _PrinterButton.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 30, 0, 0, 228, 28);
            _PrinterButton.Click += (s, e) =>
            {
                if (_ContextAction != null)
                    _ContextAction(new MNRect(_PrinterButton.Location.X, _PrinterButton.Location.Y, _PrinterButton.Layout.Size.Width, _PrinterButton.Layout.Size.Height));
            };
            _QuantityTextBox.Name = "_QuantityTextBox";
            _QuantityTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 65, 0, 0, 228, 26);
            _DontShowAgainCheckBox.Name = "_DontShowAgainCheckBox";
            _DontShowAgainCheckBox.Text = AldeLin.Resources.Strings.Strings.ATTENTION_DO_NOT_SHOW_AGAIN;
            _DontShowAgainCheckBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 98, 0, 0, 228, 26);

            // Element layout is suspended while the four children are added and resumed once
            // afterwards.
            _Panel.SuspendElementLayout();
            _Panel.Children.Add(_LblPrinters);
            _Panel.Children.Add(_PrinterButton);
            _Panel.Children.Add(_QuantityTextBox);
            _Panel.Children.Add(_DontShowAgainCheckBox);
            _Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            _Panel.Name = "_Panel";
            Controls.Add(_Panel);
            // The tops 5, 30, 65 and 98 with heights 22, 28, 26 and 26 stack the elements down to
            // 124 within the 130-pixel height.
            Size = new Size(238, 130);
            _Panel.ResumeElementLayout(false);

            ApplyLayout(_LblPrinters);
            ApplyLayout(_PrinterButton);
            ApplyLayout(_QuantityTextBox);
            ApplyLayout(_DontShowAgainCheckBox);
        }

        /// <summary>
        /// Returns the raw text unparsed, exactly as typed.
        /// </summary>
        public string SelectedQuantity { get { return _QuantityTextBox.Text; } }

        public bool DontShowAgain { get { return _DontShowAgainCheckBox.Checked; } }

        /// <summary>
        /// Valid only after Init; reads the name at the index last given to SelectPrinter.
        /// </summary>
        public string SelectedPrinter { get { return _Printers[_SelectedIndex]; } }

        public void Init(List<string> printers, int defaultPrinterIndex, int defaultQuantity, Action<MNRect> contextAction)
        {
            _Printers = printers;
            _ContextAction = contextAction;
            _QuantityTextBox.Text = defaultQuantity.ToString();
            // Runs after _Printers is set, since SelectPrinter reads the list; defaultPrinterIndex
            // must lie within it.
            SelectPrinter(defaultPrinterIndex);
        }

        public void SelectPrinter(int index)
        {
            _SelectedIndex = index;
            _PrinterButton.Text = _Printers[index];
        }

        public override void Destroy()
        {
            _ContextAction = null;
            base.Destroy();
        }
    }
}
