/*
 * Shows the saved printers as a touch-scrollable list, or a panel with a message when there are
 * none. Init stores two callbacks. Tapping a row passes that row's PrinterSetting to the selection
 * callback. Tapping the row's button passes it, plus the sender, to the delete callback.
 * SetSavedPrinters rebuilds the rows and tags each one with its PrinterSetting so the click
 * handlers can recover it, and Destroy drops both callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Printer;
using AldeLin.Utils;
using Resco.Controls.AdvancedList;
using Resco.UIElements;

namespace AldeLin.Settings.PrinterSettings
{
    public partial class PrinterListForm : MNUserControl, IPrinterListView
    {
        #region SUPPORTING DECLARATIONS
        /// <summary>
        /// Column name bound by the text cell; the Mapping in SetSavedPrinters uses the same name,
        /// so each row's single value (the printer name) is shown in that cell.
        /// </summary>
        private const String COL_ID_SAVED_PRINTER_LINE = "SavedPrintersLineColId";
        private Action<PrinterSetting> _OnSavedPrinterSelectedAction;
        private Action<PrinterSetting, Object> _OnSavedPrinterDeletedAction;
        #endregion

        #region CONSTRUCTOR
        public PrinterListForm()
        {
            // Colors and scaling run after InitializeComponent because they change the template
            // cells it creates.
            InitializeComponent();
            ApplyColors();
            ApplyScale();
        }
        #endregion

        #region TOUCH SCREEN SUPPORT
        private void ApplyScale()
        {
            ApplyTemplateScale(NormalTemplate);
            ApplyTemplateTextCellScale(textCell2, FontStyle.Bold);
            // The button cell is placed using the list width so it stays against the right edge
            // after scaling.
            ApplyTemplateButtonCellScaleFromRight(ButtonCell1, _List.Width);
        }
        #endregion

        #region IPrinterListView MEMBERS
        public void Init(Action<PrinterSetting> printerSelectedAction,
                         Action<PrinterSetting, Object> printerDeletedAction, string deleteImagePath)
        {
            _OnSavedPrinterSelectedAction = printerSelectedAction;
            _OnSavedPrinterDeletedAction = printerDeletedAction;
        }

        /// <summary>
        /// The cast relies on SetSavedPrinters having set every row's Tag to its PrinterSetting.
        /// </summary>
        public void OnCellClicked(Object sender, CellEventArgs e)
        {
            if (_OnSavedPrinterSelectedAction != null)
                _OnSavedPrinterSelectedAction.Invoke((PrinterSetting) e.DataRow.Tag);
        }

        public void OnButtonClicked(Object sender, CellEventArgs e)
        {
            if (_OnSavedPrinterDeletedAction != null)
                _OnSavedPrinterDeletedAction.Invoke((PrinterSetting) e.DataRow.Tag, sender);
        }

        /// <summary>
        /// A null or empty list shows the empty-list panel and returns before the rows are touched.
        /// </summary>
        public void SetSavedPrinters(List<PrinterSetting> printers)
        {
            if (printers == null || printers.Count == 0)
            {
                _EmptyListPanel.Visible = true;
                return;
            }
            _EmptyListPanel.Visible = false;
            _List.DataRows.Clear();

            // Index 1 is ButtonCell1, because InitializeComponent adds textCell2 first and
            // ButtonCell1 second.
            ButtonCell displayCell = (ButtonCell)NormalTemplate.CellTemplates[1];

            Image deleteImageDefault = ImageHelper.GetResourceImage("Resources.delete");

            // The same image is used for the pressed state, so the button looks the same when
            // pressed.
            displayCell.ImageDefault = deleteImageDefault;
            displayCell.ImagePressed = deleteImageDefault;

            Mapping map = new Mapping(new[] { COL_ID_SAVED_PRINTER_LINE });

            int index;
            foreach (var printer in printers)
            {
                index = 0;
                _List.DataRows.Add(new Row(index, index, new Object[] { printer.Name }, map) { Tag = printer });
            }
        }
        #endregion

        private void ApplyColors()
        {
            textCell2.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            textCell2.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
        }

        public override void Destroy()
        {
            this._OnSavedPrinterSelectedAction = null;
            this._OnSavedPrinterDeletedAction = null;
            base.Destroy();
        }

    }
}
