/*
 * Holds state for a print-quantity dialog: Init sets the printer list, selected index, quantity
 * text and the callback that shows the printer context menu, and the bound command forwards a
 * rectangle to that callback. SelectPrinter updates the index and notifies listeners of
 * SelectedPrinter. Destroy fires OnDestroy, then drops the event, callback and command.
 */
using GalaSoft.MvvmLight.Command;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using AldeLin.Printer;
using AldeLin.Utils;

namespace AldeLin.Printer
{
    public class PrintQuantityViewModel : ProgressViewModelBase, IPrintQuantityView
    {
        public event System.Action OnDestroy;
        private Action<MNRect> _ContextAction;
        public string SelectedQuantity { get; set; }
        public bool DontShowAgain { get; set; }
        public int SelectedIndex { get; set; }
        public List<string> Printers { get; set; }
        /// <summary>
        /// Needs Init to have run; with two printers, index 2 throws.
        /// </summary>
        public string SelectedPrinter => Printers[SelectedIndex];

        public RelayCommand<MNRect> ShowPrinterContextCommand { get; set; }

        public PrintQuantityViewModel()
        {
            this.ShowPrinterContextCommand = new RelayCommand<MNRect>(OnShowPrinterContextCommand, false);
        }

        public void Init(List<string> printers, int defaultPrinterIndex, int defaultQuantity, Action<MNRect> contextAction)
        {
            this.Printers = printers;
            this.SelectedIndex = defaultPrinterIndex;
            // Quantity is kept as text, so 3 becomes "3".
            this.SelectedQuantity = defaultQuantity.ToString();
            this._ContextAction = contextAction;
        }

        public void SelectPrinter(int index)
        {
            SelectedIndex = index;
            RaisePropertyChanged(nameof(SelectedPrinter));
        }

        private void OnShowPrinterContextCommand(MNRect rect)
        {
            ActionHelper.Call<MNRect>(this._ContextAction, rect);
        }

        public override void Destroy()
        {
            base.Destroy();

            if (OnDestroy != null)
            {
                this.OnDestroy();
            }
            // Clearing after invoking stops a second Destroy from firing the handlers again.
            this.OnDestroy = null;

            this._ContextAction = null;

            this.ShowPrinterContextCommand = null;
        }
    }
}
